using System.Windows;

namespace Sudoku.Helpers
{
    public static class AncestorFinding
    {
        // Takes the parent element and the ancestor type to find.
        // Ascends the ancestor hierarchy until the first ancestor of the target type is found, or null.
        public static T GetAncestor<T>(this DependencyObject parent) where T : FrameworkElement
        {
            // The starting element is returned if it is already a T. Only logical parents are
            // followed, and a start that is not a FrameworkElement yields null.
            FrameworkElement ancestor = parent as FrameworkElement;
            while (!(ancestor is T) && ancestor != null)
                ancestor = ancestor.Parent as FrameworkElement;
            return ancestor as T;
        }
    }
}
