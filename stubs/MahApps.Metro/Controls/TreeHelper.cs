// Stand-in for the MahApps.Metro library (not served by any package registry here): walking the
// element trees (visual parent first, then logical parent; children from the logical tree unless the
// visual tree is asked for), and running an action on an object's dispatcher thread.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>The nearest ancestor of type T, or null.</summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            for (var parent = GetParentObject(child); parent != null; parent = GetParentObject(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }

        /// <summary>Every descendant of type T, depth first (the element itself is not included).</summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source, bool forceUsingTheVisualTreeHelper = false) where T : DependencyObject
        {
            if (source == null) yield break;
            foreach (var child in GetChildObjects(source, forceUsingTheVisualTreeHelper))
            {
                if (child is T found) yield return found;
                foreach (var descendant in FindChildren<T>(child, forceUsingTheVisualTreeHelper))
                {
                    yield return descendant;
                }
            }
        }

        internal static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            if (child is Visual || child is Visual3D)
            {
                var visualParent = VisualTreeHelper.GetParent(child);
                if (visualParent != null) return visualParent;
            }
            else if (child is ContentElement content)
            {
                var contentParent = ContentOperations.GetParent(content);
                if (contentParent != null) return contentParent;
            }
            return LogicalTreeHelper.GetParent(child);
        }

        private static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent, bool forceUsingTheVisualTreeHelper)
        {
            if (!forceUsingTheVisualTreeHelper && (parent is ContentElement || parent is FrameworkElement))
            {
                foreach (var child in LogicalTreeHelper.GetChildren(parent))
                {
                    if (child is DependencyObject element) yield return element;
                }
            }
            else if (parent is Visual || parent is Visual3D)
            {
                var count = VisualTreeHelper.GetChildrenCount(parent);
                for (var i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }
    }

    public static class DispatcherObjectExtensions
    {
        /// <summary>Runs the action on the object's dispatcher thread and waits for it.</summary>
        public static void Invoke(this DispatcherObject dispatcherObject, Action action)
        {
            if (dispatcherObject.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcherObject.Dispatcher.Invoke(action);
            }
        }
    }
}
