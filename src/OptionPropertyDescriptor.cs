using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Orthogonal.TagCommon
{
	/// <summary>
	/// OptionPropertyDescriptor wraps the baseProp and resolves the
	/// display name from the ShortNameAttribute.
	/// </summary>
	public class OptionPropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor baseProp;

		/// <summary>
		/// Allocator.
		/// </summary>
		/// <param name="baseProp"></param>
		public OptionPropertyDescriptor(PropertyDescriptor baseProp) : base(baseProp)
		{
            // base(baseProp) copies the name and attributes. All value access goes to the wrapped
            // descriptor, so reset, default and read-only behaviour stay those of the reflected
            // property.
            this.baseProp = baseProp;
		}

		/// <summary>
        /// Overriden function that resolves the property name from the
        /// ShortNameAttribute if existant.
        /// If the ShortNameAttribute exists, then it returns the short name.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				string sName = null;

				// The first ShortNameAttribute wins. One whose ShortName is null falls back to the
				// normal display name.
				foreach (Attribute attr in baseProp.Attributes) 
				{
					if (attr is ShortNameAttribute) 
					{
						sName = ((ShortNameAttribute)attr).ShortName;
						break;
					}
				}
				if (sName != null)
					return sName;

				return baseProp.DisplayName;
			}
		}

        /// <summary>
        /// Assignment of read-only-ness.
        /// </summary>
		public override bool IsReadOnly
		{
			// This comes from the wrapped descriptor, which counts both ReadOnlyAttribute and a
			// missing setter.
			get { return baseProp.IsReadOnly; }
		}


        /// <summary>
        /// Calls CanResetValue(component) on the baseProp.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
		public override bool CanResetValue(object component)
		{
			return baseProp.CanResetValue(component);
		}

        /// <summary>
        /// Calls ResetValue(component) on the baseProp.
        /// </summary>
		public override void ResetValue(object component)
		{
			baseProp.ResetValue(component);
		}

        /// <summary>
        /// Calls ShouldSerializeValue(component) on the baseProp.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
		public override bool ShouldSerializeValue(object component)
		{
			return baseProp.ShouldSerializeValue(component);
		}

        /// <summary>
        /// Calls GetValue(component) on the baseProp.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
		public override object GetValue(object component)
		{
			return baseProp.GetValue(component);
		}

        /// <summary>
        /// Calls SetValue(component) on the baseProp.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="value"></param>
		public override void SetValue(object component, object value)
		{
            // The value is written into the component by the wrapped descriptor. OnOptionsChanged
            // is not raised here.
            baseProp.SetValue(component, value);
		}

        /// <summary>
        /// Calls PropertyType on the baseProp.
        /// </summary>
		public override Type PropertyType
		{
			get { return baseProp.PropertyType; }
		}

        /// <summary>
        /// Calls ComponentType on the baseProp.
        /// </summary>        
        public override Type ComponentType
        {
            get { return baseProp.ComponentType; }
        }
    }
}
