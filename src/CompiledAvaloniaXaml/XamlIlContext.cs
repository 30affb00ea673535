/*
 * Supplies the service provider that compiled style builders receive. Context<TTarget> answers the
 * root-object, parent-stack, provide-value-target and URI services itself and returns its own
 * NameScope for INameScope. For other types it tries the static providers in order and then falls
 * back to the parent services. ForStyles creates a context rooted at a Styles object and pushes
 * that object as the first parent, so target lookups and resource walks start there.
 * XmlNamespaceInfoProvider and the per-file singletons describe the prefixes a markup extension
 * may resolve, and XamlIlHelpers exposes Setter.Value as a PropertyInfo for use as a target
 * property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The service context the style builders run in: the root object, the stack of objects being
    /// built (which resource lookups walk), the target of the markup extension being evaluated,
    /// the base URI and the name scope. Anything else is asked of the parent services.
    /// </summary>
    public static class XamlIlContext
    {
        public class Context<TTarget> : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlEagerParentStackProvider,
            IProvideValueTarget, IUriContext
        {
            private readonly IServiceProvider? _parentServices;
            /// <summary>
            /// These are checked in array order with IsInstanceOfType, so the first provider
            /// assignable to the requested type wins.
            /// </summary>
            private readonly object[] _staticProviders;
            /// <summary>
            /// Objects under construction, innermost last; every PushParent must be matched by a
            /// PopParent so the stack reflects the current nesting.
            /// </summary>
            private readonly List<object> _parents = new();

            public Context(IServiceProvider? parentServices, object[] staticProviders, string baseUri)
            {
                _parentServices = parentServices;
                _staticProviders = staticProviders;
                BaseUri = new Uri(baseUri);
            }

            public TTarget? RootObject { get; set; }
            public object? IntermediateRoot { get; set; }
            public object? ProvideTargetProperty { get; set; }
            public INameScope AvaloniaNameScope { get; } = new NameScope();
            public Uri BaseUri { get; set; }

            object IRootObjectProvider.RootObject => RootObject!;
            object IRootObjectProvider.IntermediateRootObject => IntermediateRoot!;
            /// <summary>
            /// The innermost object being built is the target; only when the stack is empty does
            /// the root object stand in.
            /// </summary>
            object IProvideValueTarget.TargetObject => _parents.Count > 0 ? _parents[^1] : RootObject!;
            object IProvideValueTarget.TargetProperty => ProvideTargetProperty!;

            public IEnumerable<object> Parents
            {
                get
                {
                    // Walks this context's stack from innermost to outermost, then continues with
                    // the enclosing provider's parents, so resource lookups search outward across
                    // nested contexts.
                    for (var i = _parents.Count - 1; i >= 0; i--)
                        yield return _parents[i];
                    if (ParentProvider != null)
                        foreach (var parent in ParentProvider.Parents)
                            yield return parent;
                }
            }

            public IReadOnlyList<object> DirectParentsStack => _parents;

            /// <summary>
            /// Recomputed on each access. The parent services are asked for the plain parent-stack
            /// interface, and the result is kept only if it also implements the eager one;
            /// otherwise it is null and Parents stops at this context's stack.
            /// </summary>
            public IAvaloniaXamlIlEagerParentStackProvider? ParentProvider =>
                _parentServices?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlEagerParentStackProvider;

            public void PushParent(object parent) => _parents.Add(parent);

            /// <summary>
            /// Removes the last pushed object; on an empty stack RemoveAt(-1) throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

            public object? GetService(Type serviceType)
            {
                // The context serves these five interfaces itself, so any of them returns this
                // same instance and its current stack and target.
                if (serviceType == typeof(IRootObjectProvider) || serviceType == typeof(IAvaloniaXamlIlParentStackProvider)
                    || serviceType == typeof(IAvaloniaXamlIlEagerParentStackProvider) || serviceType == typeof(IProvideValueTarget)
                    || serviceType == typeof(IUriContext))
                    return this;
                if (serviceType == typeof(INameScope))
                    return AvaloniaNameScope;
                foreach (var provider in _staticProviders)
                    if (serviceType.IsInstanceOfType(provider))
                        return provider;
                // Without parent services an unknown service type yields null.
                return _parentServices?.GetService(serviceType);
            }
        }

        /// <summary>The context the application hands to every style builder.</summary>
        public static Context<Styles> ForStyles(Styles styles)
        {
            // The parent services come from the runtime's root provider, there are no static
            // providers, and the base URI points at the application's App.axaml.
            var context = new Context<Styles>(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), Array.Empty<object>(), "avares://stelliberty/App.axaml")
            {
                RootObject = styles,
                IntermediateRoot = styles,
            };
            // Pushing the root first makes TargetObject and Parents begin at the Styles object.
            context.PushParent(styles);
            return context;
        }
    }

    public static class XamlIlHelpers
    {
        /// <summary>
        /// Resolved once by reflection; the null-forgiving operator asserts that Setter has a Value
        /// property.
        /// </summary>
        private static readonly PropertyInfo SetterValue = typeof(Setter).GetProperty(nameof(Setter.Value))!;

        /// <summary>The property that a setter's value targets: Setter.Value.</summary>
        public static object SetterValueProperty() => SetterValue;
    }

    /// <summary>The XML namespaces a style file declares, as the markup extensions may ask for them.</summary>
    public class XmlNamespaceInfoProvider : IAvaloniaXamlIlXmlNamespaceInfoProvider
    {
        public XmlNamespaceInfoProvider(params (string Prefix, string ClrNamespace, string Assembly)[] namespaces)
        {
            var map = new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>();
            // Each prefix maps to a one-element list. When a prefix is repeated, the later tuple
            // overwrites the earlier one.
            foreach (var (prefix, clrNamespace, assembly) in namespaces)
                map[prefix] = new[] { new AvaloniaXamlIlXmlNamespaceInfo { ClrNamespace = clrNamespace, ClrAssemblyName = assembly } };
            XmlNamespaces = map;
        }

        public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; }
    }

    // The namespaces each style file declares.
    public class PrimitivesStylesNamespaces { public static readonly XmlNamespaceInfoProvider Singleton = new(("mi", "IconPacks.Avalonia.MingCuteIcons", "IconPacks.Avalonia.MingCuteIcons"), ("controls", "Stelliberty.Desktop.Controls", "stelliberty")); }
    public class ProxyStylesNamespaces { public static readonly XmlNamespaceInfoProvider Singleton = new(("mi", "IconPacks.Avalonia.MingCuteIcons", "IconPacks.Avalonia.MingCuteIcons")); }
    public class SettingsStylesNamespaces { public static readonly XmlNamespaceInfoProvider Singleton = new(("mi", "IconPacks.Avalonia.MingCuteIcons", "IconPacks.Avalonia.MingCuteIcons")); }
    public class MenuStylesNamespaces { public static readonly XmlNamespaceInfoProvider Singleton = new(("controls", "Stelliberty.Desktop.Controls", "stelliberty")); }
}
