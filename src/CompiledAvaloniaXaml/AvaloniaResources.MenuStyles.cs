/*
 * Builds the menu-related styles: a padded, rounded popup panel border, a hand-cursor row button
 * with a custom template, a hover background for that row, and a danger-coloured row variant.
 * PopulateMenuStyles fills a caller-supplied Styles object, and BuildMenuStyles wraps it to return
 * a new one. Both share a XamlIl context whose parent stack must be pushed and popped in matched
 * pairs around each style and setter. Colours, borders and shadows come from dynamic resource keys
 * through AddMenuDynamicResourceSetter, while sizes, spacing and fonts are fixed values.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class AvaloniaResources
    {
        /// <summary>
        /// Styles are added to rootInstance in this order, so the later hover and danger styles win
        /// over the base row style where they set the same property.
        /// </summary>
        public static unsafe void PopulateMenuStyles(IServiceProvider serviceProvider, Styles rootInstance)
        {
            // The context carries the service provider, the namespace info and a base URI that
            // markup extensions such as DynamicResourceExtension use when they resolve values.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { MenuStylesNamespaces.Singleton }, "avares://stelliberty/Styles/MenuStyles.axaml");
            context.RootObject = rootInstance;
            context.IntermediateRoot = rootInstance;
            // The root is pushed first so every nested style and setter has it as an ancestor on
            // the parent stack; it is popped at the end of the method.
            context.PushParent(rootInstance);

            // Border.card-menu-panel
            var panelStyle = new Style();
            // The style stays on the parent stack while its dynamic setters are built, and is
            // popped before being added to the root so the stack is back at the root for the next
            // style.
            context.PushParent(panelStyle);
            panelStyle.Selector = Selectors.Class(Selectors.OfType(null, typeof(Border)), "card-menu-panel");
            panelStyle.Add(new Setter(Decorator.PaddingProperty, new Thickness(8.0, 8.0, 8.0, 8.0)));
            // Dynamic resource setters re-resolve when the resource changes, for example on a
            // theme switch, unlike the literal Thickness and CornerRadius values.
            AddMenuDynamicResourceSetter(context, panelStyle, Border.BackgroundProperty, "AppPopupSurfaceBrush");
            AddMenuDynamicResourceSetter(context, panelStyle, Border.BorderBrushProperty, "AppBorderBrush");
            panelStyle.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0)));
            panelStyle.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10.0, 10.0, 10.0, 10.0)));
            AddMenuDynamicResourceSetter(context, panelStyle, Border.BoxShadowProperty, "AppDropdownShadow");
            context.PopParent();
            rootInstance.Add(panelStyle);

            // Button.card-menu-row
            var rowStyle = new Style();
            context.PushParent(rowStyle);
            rowStyle.Selector = Selectors.Class(Selectors.OfType(null, typeof(Button)), "card-menu-row");
            rowStyle.Add(new Setter(Layoutable.MinHeightProperty, 44.0));
            rowStyle.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(14.0, 11.0, 14.0, 11.0)));
            rowStyle.Add(new Setter(Layoutable.MarginProperty, new Thickness(0.0, 2.0, 0.0, 2.0)));
            rowStyle.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6.0, 6.0, 6.0, 6.0)));
            rowStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            rowStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0.0, 0.0, 0.0, 0.0)));
            AddMenuDynamicResourceSetter(context, rowStyle, TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush");
            rowStyle.Add(new Setter(TemplatedControl.FontSizeProperty, 14.0));
            rowStyle.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            rowStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            // The template content is deferred: a function pointer to MenuTemplates.CardMenuRow
            // plus the context, so the row's visual tree is created when the template is applied.
            rowStyle.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)(&MenuTemplates.CardMenuRow),
                    context)
            }));
            context.PopParent();
            rootInstance.Add(rowStyle);

            // Button.card-menu-row:pointerover /template/ Border#MenuRowRoot
            var rowHoverStyle = new Style();
            context.PushParent(rowHoverStyle);
            // Read inside-out: a Button with class card-menu-row in the :pointerover state, then
            // into its template, a Border named MenuRowRoot, so the hover colour lands on that
            // inner border rather than on the button's own Background.
            rowHoverStyle.Selector = Selectors.Name(
                Selectors.OfType(
                    Selectors.Template(
                        Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(Button)), "card-menu-row"), ":pointerover")),
                    typeof(Border)),
                "MenuRowRoot");
            AddMenuDynamicResourceSetter(context, rowHoverStyle, Border.BackgroundProperty, "AppOverlayBrush");
            context.PopParent();
            rootInstance.Add(rowHoverStyle);

            // Button.card-menu-row.danger
            var dangerRowStyle = new Style();
            context.PushParent(dangerRowStyle);
            // Matches only rows that also carry the danger class and overrides just the foreground
            // brush, so every other row setting still comes from the base row style.
            dangerRowStyle.Selector = Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(Button)), "card-menu-row"), "danger");
            AddMenuDynamicResourceSetter(context, dangerRowStyle, TemplatedControl.ForegroundProperty, "AppDangerBrush");
            context.PopParent();
            rootInstance.Add(dangerRowStyle);

            context.PopParent();
            // Completing the name scope after the last pop marks that no more names will be
            // registered.
            context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Property is set before ProvideValue so the extension has a target, and
        /// ProvideTargetProperty is pointed at Setter.Value only during that call and then cleared
        /// so later calls don't see a stale target.
        /// </summary>
        private static void AddMenuDynamicResourceSetter(XamlIlContext.Context<Styles> context, Style style, AvaloniaProperty property, string resourceKey)
        {
            var setter = new Setter();
            context.PushParent(setter);
            setter.Property = property;
            var extension = new DynamicResourceExtension(resourceKey);
            context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
            setter.Value = extension.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
        }

        /// <summary>
        /// Entry point that returns a fresh Styles instance, filled by PopulateMenuStyles, on each call.
        /// </summary>
        public static Styles BuildMenuStyles(IServiceProvider serviceProvider)
        {
            // A new Styles instance is created on every call, so callers never share one.
            var rootInstance = new Styles();
            PopulateMenuStyles(serviceProvider, rootInstance);
            return rootInstance;
        }
    }
}
