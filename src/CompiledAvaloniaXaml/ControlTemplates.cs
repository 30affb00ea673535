/*
 * Builds the visual trees of control templates in code, one fresh tree per call, from the service
 * provider the template is instantiated with. TemplateParts does the shared work: Named sets a
 * control's name and registers it in the INameScope found among those services, Presenter makes a
 * ContentPresenter template-bound to the templated control's content, content template, padding
 * and content alignment, and Root wraps a child in a Border bound to the control's background,
 * border and corner radius. Builders pass paintsBox true when the presenter carries the box itself
 * and false when a Root border already paints it, so the box is drawn once.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The control templates that the style builders point at. Each builder makes one new visual
    /// tree, registers its named parts in the template's name scope and returns the root.
    /// </summary>
    internal static class TemplateParts
    {
        /// <summary>
        /// Sets the name, then registers the control under it in the template's name scope; when
        /// the provider has no INameScope only Name is set. It returns the same control, so it can
        /// be nested inside the constructor calls that build the tree.
        /// </summary>
        internal static T Named<T>(IServiceProvider services, T control, string name) where T : Control
        {
            control.Name = name;
            (services.GetService(typeof(INameScope)) as INameScope)?.Register(name, control);
            return control;
        }

        // The templated control's content, padding and content alignment.
        internal static ContentPresenter Presenter(IServiceProvider services, bool paintsBox)
        {
            var presenter = Named(services, new ContentPresenter(), "PART_ContentPresenter");
            // TemplateBinding follows the templated parent, so changing the control's Content,
            // ContentTemplate, Padding or content alignment later updates the presenter without
            // rebuilding the template.
            presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            presenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
            // Only when the presenter is the whole tree does it paint the templated control's
            // background and border; under a Root border it stays transparent.
            if (paintsBox)
                PaintBox(presenter, ContentPresenter.BackgroundProperty, ContentPresenter.BorderBrushProperty,
                    ContentPresenter.BorderThicknessProperty, ContentPresenter.CornerRadiusProperty);
            return presenter;
        }

        // A border that carries the templated control's box around the presenter.
        internal static Border Root(IServiceProvider services, string name, Control child)
        {
            // The border is registered under the caller's name, for example "SegRoot" or
            // "ChipRoot", so the part can be found by that name in the template's scope.
            var root = Named(services, new Border { Child = child }, name);
            PaintBox(root, Border.BackgroundProperty, Border.BorderBrushProperty, Border.BorderThicknessProperty, Border.CornerRadiusProperty);
            return root;
        }

        /// <summary>
        /// Binds the four box properties of the target to the templated parent's. The properties
        /// are passed in because Border and ContentPresenter each declare their own Background,
        /// BorderBrush, BorderThickness and CornerRadius.
        /// </summary>
        private static void PaintBox(Control target, AvaloniaProperty background, AvaloniaProperty borderBrush,
            AvaloniaProperty borderThickness, AvaloniaProperty cornerRadius)
        {
            target.Bind(background, new TemplateBinding(TemplatedControl.BackgroundProperty));
            target.Bind(borderBrush, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            target.Bind(borderThickness, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            target.Bind(cornerRadius, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        }
    }

    // Button.input-inline-icon, ToggleButton.segmented, ToggleButton.radio-card, ToggleButton.chain-chip
    public static class DialogTemplates
    {
        /// <summary>
        /// A single presenter that also paints the box, with no wrapping border.
        /// </summary>
        public static object InputInlineIcon(IServiceProvider services) => TemplateParts.Presenter(services, true);

        public static object Segmented(IServiceProvider services) =>
            TemplateParts.Root(services, "SegRoot", TemplateParts.Presenter(services, false));

        public static object RadioCard(IServiceProvider services)
        {
            // A 16 px outlined circle. Its stroke comes from the AppBorderBrush resource as an
            // observable, so a change to that resource restrokes the ring.
            var ring = TemplateParts.Named(services, new Ellipse { Width = 16, Height = 16, StrokeThickness = 1.5 }, "RadioRing");
            ring.Bind(Shape.StrokeProperty, ring.GetResourceObservable("AppBorderBrush"));
            // A 6 px dot registered as "RadioDot"; it starts hidden and nothing in this builder
            // makes it visible.
            var dot = TemplateParts.Named(services, new Ellipse { Width = 6, Height = 6, IsVisible = false }, "RadioDot");
            // The Panel puts the ring and the dot in the same cell so they overlap, and centres
            // the mark vertically against the content.
            var mark = new Panel { VerticalAlignment = VerticalAlignment.Center, Children = { ring, dot } };
            var presenter = TemplateParts.Presenter(services, false);
            // Column 0 is Auto and holds the mark, column 1 is star-sized and holds the content,
            // with 10 px between them.
            Grid.SetColumn(presenter, 1);
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10, Children = { mark, presenter } };
            return TemplateParts.Root(services, "CardRoot", grid);
        }

        public static object ChainChip(IServiceProvider services) =>
            TemplateParts.Root(services, "ChipRoot", TemplateParts.Presenter(services, false));
    }

    // Button.list-chip
    public static class ListPageTemplates
    {
        public static object ListChip(IServiceProvider services) =>
            TemplateParts.Root(services, "ChipRoot", TemplateParts.Presenter(services, false));
    }

    // Button.toolbar-icon, CardMenuButton.toolbar-icon, Button.card-hit-area
    public static class PrimitivesTemplates
    {
        public static object ToolbarIcon(IServiceProvider services) => TemplateParts.Presenter(services, true);

        public static object MenuToolbarIcon(IServiceProvider services) => TemplateParts.Presenter(services, true);

        public static object CardHitArea(IServiceProvider services) => TemplateParts.Presenter(services, true);
    }

    // Button.proxy-group-tab, Button.delay-test-button
    public static class ProxyTemplates
    {
        public static object ProxyGroupTab(IServiceProvider services)
        {
            // A 2 px underline with a rounded end of radius 1, pinned to the bottom edge and
            // centred horizontally. No width is set in this builder.
            var underline = TemplateParts.Named(services, new Border
            {
                Height = 2,
                CornerRadius = new CornerRadius(1),
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Center,
            }, "TabUnderline");
            // Its fill follows the AppAccentBrush resource observable rather than a fixed brush.
            underline.Bind(Border.BackgroundProperty, underline.GetResourceObservable("AppAccentBrush"));
            // The Panel layers the underline over the presenter, which paints the box here because
            // there is no Root border.
            return new Panel { Children = { TemplateParts.Presenter(services, true), underline } };
        }

        public static object DelayTestButton(IServiceProvider services) => TemplateParts.Presenter(services, true);
    }

    // Button.accent-swatch
    public static class SettingsTemplates
    {
        public static object AccentSwatch(IServiceProvider services) => TemplateParts.Presenter(services, true);
    }

    // Button.card-menu-row
    public static class MenuTemplates
    {
        public static object CardMenuRow(IServiceProvider services) =>
            TemplateParts.Root(services, "MenuRowRoot", TemplateParts.Presenter(services, false));
    }
}
