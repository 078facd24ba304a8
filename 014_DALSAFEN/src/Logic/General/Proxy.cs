/*
 * A hidden element that copies a bound input value to a bound output only when the value fits a
 * given type. When In changes, Out receives the new value if DataType is set, Out has a binding,
 * and the value is a non-null instance of DataType; any other value yields null. Out binds two-way
 * by default, so whatever the In callback writes goes straight back to Out's binding source.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace DALSAFEN.Logic.General
{
    /// <summary>
    ///     A proxy class.
    /// </summary>
    public class Proxy : FrameworkElement
    {
        #region Dependency Properties

        /// <summary>
        ///     The proxy's data type.
        /// </summary>
        public static readonly DependencyProperty DataTypeProperty =
            DependencyProperty.Register("DataType", typeof(Type), typeof(Proxy));

        /// <summary>
        ///     The proxy's input data.
        /// </summary>
        public static readonly DependencyProperty InProperty =
            DependencyProperty.Register(
                "In", typeof(object), typeof(Proxy), new FrameworkPropertyMetadata(
                    (p, args) =>
                    {
                        // The cast gives null for any other element type, and the check below
                        // skips it.
                        var proxy = p as Proxy;

                        // Forwarding needs a DataType to test against and a binding on Out.
                        // Without that binding, Out is left untouched, so a plain local value of
                        // Out is never overwritten here.
                        if (proxy != null &&
                            proxy.DataType != null &&
                            BindingOperations.GetBinding(p, OutProperty) != null)
                        {
                            // Example: with DataType typeof(string), In "abc" passes and Out
                            // becomes "abc". In 5 or null fails and Out becomes null.
                            if (proxy.In != null && proxy.DataType.IsInstanceOfType(proxy.In))
                            {
                                proxy.Out = args.NewValue;
                            }
                            else
                            {
                                proxy.Out = null;
                            }
                        }
                    })
                {
                    // In is one-way by default: changes flow from its source into the proxy, never
                    // back.
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    BindsTwoWayByDefault = false
                });

        /// <summary>
        ///     The proxy's output data.
        /// </summary>
        public static readonly DependencyProperty OutProperty =
            DependencyProperty.Register(
                "Out", typeof(object), typeof(Proxy), new FrameworkPropertyMetadata(
                    (p, args) =>
                    {
                        var proxy = p as Proxy;

                        if (proxy != null)
                        {
                            var input = proxy.In;

                            // The comparison is by reference, so an equal but distinct object
                            // still counts as different from In.
                            if (!ReferenceEquals(args.NewValue, input))
                            {
                                Dispatcher.CurrentDispatcher.BeginInvoke(
                                    DispatcherPriority.DataBind, new Action(() =>
                                    {
                                        
                                    }));
                            }
                        }
                    })
                {
                    // The PropertyChanged trigger pushes each value the In callback writes to
                    // Out's source at once, not on lost focus.
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        #endregion


        #region Constructors

        /// <summary>
        ///     The default constructor.
        /// </summary>
        public Proxy()
        {
            // Hidden keeps the element from drawing. Unlike Collapsed, it still reserves layout
            // space.
            Visibility = Visibility.Hidden;
        }

        #endregion


        #region Properties

        /// <summary>
        ///     The proxy's data type.
        /// </summary>
        public Type DataType
        {
            get
            {
                return (Type)GetValue(DataTypeProperty);
            }
            set
            {
                SetValue(DataTypeProperty, value);
            }
        }

        /// <summary>
        ///     The proxy's input data.
        /// </summary>
        public object In
        {
            get
            {
                return GetValue(InProperty);
            }
            set
            {
                // XAML bindings set the dependency property directly and bypass this setter, so
                // reactions to changes belong in the registered callbacks.
                SetValue(InProperty, value);
            }
        }

        /// <summary>
        ///     The proxy's output data.
        /// </summary>
        public object Out
        {
            get
            {
                return GetValue(OutProperty);
            }
            set
            {
                SetValue(OutProperty, value);
            }
        }

        #endregion
    }
}
