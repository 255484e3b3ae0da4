/*
 * Lets a class that is not a DependencyObject watch a dependency property on another object. It
 * does this by binding that property one way onto its own Value property. When the source changes,
 * the binding updates Value, the property's change callback runs, and ValueChanged is raised with
 * the watched object as sender.
 */
using System.Windows;
using System.Windows.Data;

// ReSharper disable CheckNamespace
namespace IXVEVO.Utility
// ReSharper restore CheckNamespace
{
	/// <summary>
	/// WPF class used to receive DependencyProperty events in non-DependencyObject
	/// classes.
	/// </summary>
	/// <typeparam name="T"></typeparam>	
    public class DependencyPropertyChangedHelper<T> : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T),
            typeof(DependencyPropertyChangedHelper<T>),
            new FrameworkPropertyMetadata(OnValueChanged));

		private DependencyObject m_TrackedObject;

		#region "Helper Methods"

        /// <summary>
        /// The callback registered with the property is static, so it casts the object back to this
        /// helper and forwards the change to the instance method.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DependencyPropertyChangedHelper<T>).OnValueChanged(e);
        }

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                // The watched object is passed as sender instead of the helper, so handlers see
                // the object whose property changed.
                ValueChanged(m_TrackedObject, e);
            }
        }
		#endregion

        public event DependencyPropertyChangedEventHandler ValueChanged;


        public DependencyPropertyChangedHelper(DependencyObject obj, string propertyName)
        {
			m_TrackedObject = obj;
            Binding binding = new Binding(propertyName);
            binding.Source = obj;
            // A one-way binding only carries changes from the source into Value. Setting Value
            // here does not write back to the watched object.
            binding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

		public DependencyPropertyChangedHelper(DependencyObject obj, PropertyPath propertyPath)
		{
			m_TrackedObject = obj;
			Binding binding = new Binding();
			binding.Source = obj;
			binding.Mode = BindingMode.OneWay;
			binding.Path = propertyPath;
			BindingOperations.SetBinding(this, ValueProperty, binding);
		}


		public DependencyObject TrackedObject
		{
			get { return m_TrackedObject; }
		}


		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
        public T Value
        {
            get{ return (T)GetValue( ValueProperty ); }
            set{ SetValue( ValueProperty, value ); }
        }
    }
}
