/*
 * Holds a tab name and an icon as dependency properties, so both can be set, bound or styled from
 * XAML. Both properties default to an empty string, including the object-typed Icon.
 */
using System.Windows;

namespace ChromaAlerts.Components
{
    internal class NavigationHeader : DependencyObject
    {
        public static DependencyProperty TabNameProperty = DependencyProperty.Register(
            "TabName", typeof(string), typeof(NavigationHeader),
            new UIPropertyMetadata(""));

        public string TabName
        {
            get { return (string) GetValue(TabNameProperty); }
            set { SetValue(TabNameProperty, value); }
        }

        public static DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof (object), typeof (NavigationHeader),
            new UIPropertyMetadata(""));

        /// <summary>
        /// Typed as object, so the value is not restricted to text; reads return whatever was
        /// stored, unconverted.
        /// </summary>
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
