/*
 * A TextBox that pushes its Text to the bound source on every TextChanged event, by calling
 * UpdateSource on the binding expression for Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    /// <summary>
    /// Non-delayed updated on text changed for the User Control.
    /// </summary>
    public class InstantTextBox : System.Windows.Controls.TextBox
    {
        public InstantTextBox()
        {
            this.TextChanged += new TextChangedEventHandler(InstantTextBox_TextChanged);
        }

        void InstantTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var binding = GetBindingExpression(TextBox.TextProperty);
            // When Text has no binding there is nothing to update, so the change is ignored.
            if (binding != null)
                binding.UpdateSource();
        }
    }
}
