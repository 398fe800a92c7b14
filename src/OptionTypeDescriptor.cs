using System;
using System.ComponentModel;
using System.Reflection;

namespace Orthogonal.TagCommon
{
    /// <summary>
    /// TypeDescriptor for XmlOptionBase.
    /// </summary>
    public class OptionTypeDescriptor : ICustomTypeDescriptor
    {
        /// <summary>
        /// Gets the properties filtered by the attributes, each wrapped in an OptionPropertyDescriptor.
        /// </summary>
        /// <param name="attributes">The filter attributes.</param>
        /// <returns>A collection of OptionPropertyDescriptor.</returns>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Passing true makes TypeDescriptor skip this class's own ICustomTypeDescriptor.
            // Otherwise the call would come back here and recurse without end. The filter, such as
            // Browsable(true) from a PropertyGrid, is applied before wrapping, so hidden
            // properties stay out.
            PropertyDescriptorCollection props =
              TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection newProps =
              new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in props)
            {
                // Wrapping lets the grid show a ShortName in place of the property name. The set
                // and order stay those of the unwrapped collection.
                newProps.Add(new OptionPropertyDescriptor(prop));
            }
            return newProps;
        }

        /// <summary>
        /// Gets the properties, each wrapped in an OptionPropertyDescriptor.
        /// </summary>
        /// <returns>A collection of OptionPropertyDescriptor.</returns>
        public PropertyDescriptorCollection GetProperties()
        {
            // This works as above without a filter, so non-browsable properties are included.
            PropertyDescriptorCollection props =
              TypeDescriptor.GetProperties(this, true);
            PropertyDescriptorCollection newProps =
              new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in props)
            {
                newProps.Add(new OptionPropertyDescriptor(prop));
            }
            return newProps;
        }
        
        /// <summary>
        /// Calls TypeDescriptor.GetAttributes(this, true);
        /// </summary>
        /// <returns></returns>
		public AttributeCollection GetAttributes()
		{
			// Passing true again stops the lookup from re-entering this descriptor. The same holds
			// for the members below.
			return TypeDescriptor.GetAttributes(this, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetClassName(this, true);
        /// </summary>
        /// <returns></returns>
		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetComponentName(this, true);
        /// </summary>
        /// <returns></returns>
		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetConverter(this, true);
        /// </summary>
        /// <returns></returns>
		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetDefaultEvent(this, true);
        /// </summary>
        /// <returns></returns>
		public System.ComponentModel.EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetDefaultProperty(this, true);
        /// </summary>
        /// <returns></returns>
		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetEditor(this, editorBaseType, true);
        /// </summary>
        /// <returns></returns>
		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetEvents(this, attributes, true);
        /// </summary>
        /// <returns></returns>
		public System.ComponentModel.EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

        /// <summary>
        /// Calls TypeDescriptor.GetEvents(this, true);
        /// </summary>
        /// <returns></returns>
		public System.ComponentModel.EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

        /// <summary>
        /// Returns this instance as the property owner.
        /// </summary>
        /// <returns></returns>
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			// Grid reads and edits through any descriptor target this instance itself.
			return this;
		}
	}
}
