using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Resources;

namespace MultiLanguageMarkup
{
    #region Class LangExtension ====================================================== Class LangExtension
    /// <summary>
    /// Markup extension that resolves a resource key to a string and records each FrameworkElement
    /// target, so ml_UpdateControls can assign the string again later.
    /// </summary>
    internal class LangExtension : MarkupExtension
    {
        #region Private Fields ======================================================= Private Fields

        private static string RootNamespace;
        private static readonly ResourceManager ResMgr;

        private string _ResourceKey;
        private List<Tuple<FrameworkElement, PropertyInfo>> _Targets;
        #endregion Private Fields

        #region Constructor ========================================================== Constructor

        static LangExtension()
        {
            RootNamespace = "ZwStart";
            // The base name must match the embedded resource name "ZwStart.Properties.Resources"
            // in this assembly. If the namespace changes, every lookup fails.
            ResMgr = new ResourceManager(RootNamespace + ".Properties.Resources", Assembly.GetExecutingAssembly());
        }

        public LangExtension(string resourceKey)
        {
            _ResourceKey = resourceKey;
            _Targets = new List<Tuple<FrameworkElement, PropertyInfo>>();
        }

        #endregion Constructor

        #region Private Methods ===================================================== Private Methods

        /// <summary>
        /// Style and template setters hit the SharedDp branch and get the extension itself back.
        /// Every other target gets the string for the current UI culture.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            DependencyProperty targetProperty = provideValueTarget.TargetProperty as DependencyProperty;

            if (provideValueTarget.TargetObject is FrameworkElement)
            {
                FrameworkElement targetElement = provideValueTarget.TargetObject as FrameworkElement;
                // The CLR property is looked up by the dependency property's name. It is null when
                // no public property has that name, and ml_UpdateControls skips such entries.
                PropertyInfo targetPropertyInfo = targetElement.GetType().GetProperty(targetProperty.Name);

                targetElement.Unloaded += Element_Unloaded;
                _Targets.Add(new Tuple<FrameworkElement, PropertyInfo>(targetElement, targetPropertyInfo));
            }
            else if (provideValueTarget.TargetObject.GetType().FullName == "System.Windows.SharedDp")
            {
                //
                // If the target object is not not a FrameworkElement, then it has to be an object
                // shared by many controls, for example a style or template.
                //
                // In this case, there is nothing we can do.
                //
                return this;
            }

            // GetString uses CurrentUICulture, which App_OnStartup sets. An unknown key yields
            // null.
            return ResMgr.GetString(_ResourceKey);
        }

        /// <summary>
        /// Re-reads the resource for the current UI culture and writes it into every recorded
        /// target through reflection.
        /// </summary>
        protected virtual void ml_UpdateControls()
        {
            foreach (var target in _Targets)
            {
                FrameworkElement element = target.Item1;
                PropertyInfo targetPropertyInfo = target.Item2;

                if (element != null && targetPropertyInfo != null)
                {
                    var propertyResValue = ResMgr.GetString(_ResourceKey);
                    targetPropertyInfo.SetValue(element, propertyResValue, null);
                }
            }
        }
        #endregion Private Methods

        #region Event Handlers ======================================================= Event Handlers

        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (element != null)
            {
                //
                // This may happen when an element is only removed from the UIElementCollection for
                // a while, and is going to be added back by the UI designer later.
                //
                element.Unloaded -= Element_Unloaded;
                // Drops every entry for this element, so later updates no longer touch it.
                _Targets.RemoveAll(x => x.Item1 == element);
            }
        } 
        #endregion Event Handlers
    }
    #endregion Class LangExtension
}
