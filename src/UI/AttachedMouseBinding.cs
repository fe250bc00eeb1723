/*
 * Attached Command and CommandParameter properties for use on an InputBinding such as a
 * MouseBinding. The attached property can take a data binding, and its change callback copies each
 * new value into the InputBinding's own Command or CommandParameter. On any other element the
 * value is stored but has no effect.
 */
using System.Windows;
using System.Windows.Input;

namespace ObvoTor.UI
{
    public class AttachedMouseBinding
    {
        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        // Using a DependencyProperty as the backing store for Command.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(AttachedMouseBinding),
            new FrameworkPropertyMetadata(CommandChanged));

        /// <summary>
        /// Runs on every change of the attached Command. Clearing the attached value passes null
        /// through, so the InputBinding loses its command too.
        /// </summary>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBinding inputBinding = d as InputBinding;

            if (inputBinding != null)
            {
                inputBinding.Command = e.NewValue as ICommand;
            }
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        // Using a DependencyProperty as the backing store for CommandParameter.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(AttachedMouseBinding),
            new FrameworkPropertyMetadata(CommandParameterChanged));

        /// <summary>
        /// Mirrors CommandChanged for the parameter and copies the new value as is, including null.
        /// </summary>
        private static void CommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBinding inputBinding = d as InputBinding;

            if (inputBinding != null)
            {
                inputBinding.CommandParameter = e.NewValue;
            }
        }
    }
}
