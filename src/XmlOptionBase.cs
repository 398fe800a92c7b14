/*
 * Stores options as public properties that carry a CategoryAttribute, and moves them to and from
 * an XML file. GetXmlOptionData reads those properties through reflection, and the hash, the
 * dictionary export and Save all build on it. Save groups the values by category, with one element
 * per property, and converts them with type converters under the invariant culture. Load walks the
 * same layout and matches elements to properties by name. SetDefaults takes its values from
 * DefaultValueAttribute.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Orthogonal.TagCommon
{
	/// <summary>
	/// Xml Options controller.
	/// </summary>
	public abstract class XmlOptionBase : OptionTypeDescriptor, ICloneable
	{
		#region OnOptionsChanged event

		/// <summary>
		/// Called whenever the options are changed.
		/// </summary>
		public event EventHandler OnOptionsChanged;

		#endregion

		// ticker
		private StringBuilder	    sb;

		// related to load and save.
		private Dictionary<string, List<XmlOptionData>>
					                hash;
		/// <summary>
		/// These working buffers are reused. Each call to GetHashCode, Save or GetXmlOptionData
		/// clears and refills them.
		/// </summary>
		private List<XmlOptionData>	optlist;

		/// <summary>
		/// Constructor.
		/// </summary>
		public XmlOptionBase()
		{
			sb = new StringBuilder();
			hash = new Dictionary<string, List<XmlOptionData>>();
			optlist = new List<XmlOptionData>();
		}

		/// <summary>
		/// Retrieve a hash code for this object.
		/// </summary>
		/// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            sb.Length = 0;
            // Read-only and hidden properties are left out, so only options a user can edit affect
            // the hash. For example, A=1 and B=x give the string "A=1B=x".
            XmlOptionData[] list = GetXmlOptionData(false, false);
            for (int i = 0; i < list.Length; i++) {
                sb.AppendFormat("{0}={1}", list[i].name, list[i].value);
            }
            return sb.ToString().GetHashCode();
        }

        #region Save and Load

		/// <summary>
		/// Clone this instance of the object.
		/// </summary>
		/// <returns>A clone.</returns>
		public object Clone()
		{
			// This is a shallow copy. Reference fields, including the buffers and the event's
			// handler list, point to the same objects in both instances.
			return MemberwiseClone();
		}

		/// <summary>
		/// Load the options from an XML file assembled from Save method.
		/// </summary>
		/// <param name="fileName">Xml file.</param>
		/// <returns>If successful, returns true, else false.  Typically, the only reason to return false is because the options file does not exist.</returns>
		public bool Load(string fileName)
		{
            // Returns false when the file is missing, but a file that is present and malformed
            // throws from XmlDocument.Load.
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            if (!File.Exists(fileName))
                return false;

			XmlDocument xdoc = new XmlDocument();
			// With no resolver, the document does not fetch external resources such as DTDs.
			xdoc.XmlResolver = null;
			xdoc.Load(fileName);

			// The path starts with "//", so it matches this structure anywhere in the document. If
			// no category is found, the method returns false.
			XmlNodeList catlist = xdoc.DocumentElement.SelectNodes("//options/categories/category");
			if (catlist == null || catlist.Count == 0)
				return false;

			for (int i = 0; i < catlist.Count; i++)
			{
				XmlNode cat = catlist[i];

				string catName = cat.Attributes["name"].Value;

				XmlNodeList items = cat.ChildNodes;
				for (int j = 0; j < items.Count; j++)
				{
					XmlNode item = items[j];

					// Comments and text between elements are skipped. Each element is matched to a
					// public property with the same name.
					if (!(item is XmlElement))
						continue;

					PropertyInfo propInfo = GetType().GetProperty(item.Name);

					// Save writes null="True" for null values, and Boolean.TrueString is "True".
					// The null check comes first, so a null marker clears the property whatever
					// its type.
					if (propInfo != null && GetAttr(item, "null", null) == Boolean.TrueString)
					{
						propInfo.SetValue(this, null, null);
					}
					else if (propInfo == null)
					{
						// An unknown element is reported to the console and skipped, and the
						// remaining elements still load.
						Console.WriteLine("## No property with name {0}", item.Name);
					}
					else if (propInfo.PropertyType.IsArray)
					{
                        // A missing length attribute gives -1, which is reported and the element
                        // skipped. A non-numeric value makes int.Parse throw.
                        int arrLen = int.Parse(GetAttr(item, "length", "-1"));

						if (arrLen == -1)
							Console.WriteLine("## no length attribute for array");
						else
						{
							Type elementType = propInfo.PropertyType.GetElementType();
							TypeConverter tc = TypeDescriptor.GetConverter(elementType);

							if (tc == null)
							{
								Console.WriteLine("## No converter for name {0} array type {1}", item.Name, elementType.Name);
							}
							else if (item.ChildNodes.Count != arrLen)
							{
								Console.WriteLine("## Array length {0} does not match child node count {1}", arrLen, item.ChildNodes.Count);
							}
							else
							{
								Array arr = Array.CreateInstance(elementType, arrLen);

								// Children are read by position, not by their index attribute. An
								// item marked null keeps the element type's default value: null
								// for references, zero for numbers.
								for (int k = 0; k < arrLen; k++)
								{
									XmlNode elemItem = item.ChildNodes[k];
	
									if (GetAttr(elemItem, "null", null) == Boolean.TrueString)
										continue;

                                    // The invariant culture matches Save, so for example 1.5 reads
                                    // back the same under any current culture.
                                    object elemValue = 
                                        tc.ConvertFromString(null, CultureInfo.InvariantCulture, elemItem.InnerText);

									arr.SetValue(elemValue, k);
								}

								propInfo.SetValue(this, arr, null);
							}
						}
					}
					else
					{	
						TypeConverter tc = TypeDescriptor.GetConverter(propInfo.PropertyType);

						if (tc == null)
						{
							Console.WriteLine("## No converter for name {0} type {1}", item.Name, propInfo.PropertyType.Name);
						}
                        else
                        {
                            object propValue =
                                tc.ConvertFromString(null, CultureInfo.InvariantCulture, item.InnerText);

                            propInfo.SetValue(this, propValue, null);
                        }
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Save options to an XML file.  Internally uses the GetXmlOptionData method.
		/// </summary>
		/// <param name="fileName">Xml file.</param>
		/// <exception cref="ArgumentNullException">fileName is null.</exception>
		public void Save(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			XmlTextWriter xwtr = null;
			bool opened = false;

			try {
				// The flag is set only after the writer is created, so finally calls Close only on
				// a writer that exists.
				xwtr = new XmlTextWriter(fileName, Encoding.UTF8);
				opened = true;
				
				xwtr.Indentation = 2;
				xwtr.Formatting = Formatting.Indented;
				xwtr.WriteStartDocument();

                xwtr.WriteComment(string.Format("XML Options Version {0} Save UTC {1} Machine {2} typeName {3}",
                    GetType().Assembly.GetName().Version,
                    DateTime.UtcNow.ToString("s"),
                    Environment.MachineName,
                    GetType().Name));

				xwtr.WriteStartElement("options");
				// The ver attribute is written but Load does not read it.
				xwtr.WriteAttributeString("ver", "2");

				// Save includes read-only and hidden options, unlike the hash. Array.Sort orders
				// them with XmlOptionData's own comparison.
				XmlOptionData[] dataArr = GetXmlOptionData(true, true);
				Array.Sort(dataArr);

				hash.Clear();

				// generate hash of categories
				for (int i = 0; i < dataArr.Length; i++)
				{
					// Items go into per-category lists in sorted order. Categories are then
					// written in the dictionary's enumeration order.
					if (hash.ContainsKey(dataArr[i].category)) {
						hash[dataArr[i].category].Add(dataArr[i]);
					}
					else {
						List<XmlOptionData> list = new List<XmlOptionData>();
						hash.Add(dataArr[i].category, list);
						list.Add(dataArr[i]);
					}
				}

				// write out the group list
				xwtr.WriteStartElement("categories");
				// The count attribute is the number of distinct categories, not the number of
				// options.
				xwtr.WriteAttributeString("count", hash.Count.ToString());

                foreach (KeyValuePair<string, List<XmlOptionData>> kvp in hash)
				{
					//  <category name="test">
					xwtr.WriteStartElement("category");
					xwtr.WriteAttributeString("name", kvp.Key);

					List<XmlOptionData> list = kvp.Value;
					for (int j = 0; j < list.Count; j++)
						WriteDataItem(xwtr, list[j]);
							
					xwtr.WriteEndElement();
				}

				xwtr.WriteEndElement();
				xwtr.WriteEndElement();
				xwtr.WriteEndDocument();
			}
			catch {
				throw;
			}
			finally {
				if (opened)
					xwtr.Close();
			}
		}

		private void WriteDataItem(XmlTextWriter xwtr, XmlOptionData data)
		{
			// The element is named after the property, which is what Load looks up with
			// GetProperty.
			xwtr.WriteStartElement(data.name);

			if (data.value == null)
			{
				xwtr.WriteAttributeString("null", Boolean.TrueString);
			}
			else if (data.value.GetType().IsArray)
			{
				Type arrType = data.value.GetType().GetElementType();

				TypeConverter tc = TypeDescriptor.GetConverter(arrType);
                if (tc == null) {
                    throw new NotSupportedException(string.Format("No type converter for array type {0} name {1}",
                        arrType.FullName, data.name));
                }

				Array vArr = (Array)data.value;
				// Only one-dimensional arrays are written, because Load rebuilds arrays with a
				// single length. Other ranks stop the save with NotSupportedException.
				if (vArr.Rank != 1)
				{
					throw new NotSupportedException(string.Format("Array rank {0} name {1}", vArr.Rank, data.name));
				}

				xwtr.WriteAttributeString("type", arrType.Name);
				// For example, an int array {1, 2} becomes type="Int32" length="2" with two item
				// children holding 1 and 2.
				xwtr.WriteAttributeString("length", vArr.Length.ToString());

				for (int i = 0; i < vArr.Length; i++)
				{
					xwtr.WriteStartElement("item");
					xwtr.WriteAttributeString("index", i.ToString());

					object arrItem = vArr.GetValue(i);
					if (arrItem == null)
					{
						xwtr.WriteAttributeString("null", Boolean.TrueString);
					}
					else
                    {
                        string strValue = tc.ConvertToString(null, CultureInfo.InvariantCulture, arrItem);
                        xwtr.WriteString(strValue);
                    }

					xwtr.WriteEndElement();
				}
			} 
			else
			{
                // Here the converter is looked up from the value instance, while Load looks it up
                // from the property's declared type.
                TypeConverter tc = TypeDescriptor.GetConverter(data.value);
				if (tc == null) {
					throw new NotSupportedException(string.Format("No type converter for type {0} name {1}", 
                        data.value.GetType().FullName, data.name));
				}

                string strValue = tc.ConvertToString(null, CultureInfo.InvariantCulture, data.value);

				xwtr.WriteAttributeString("type", data.value.GetType().Name);
				xwtr.WriteString(strValue);
			}

			xwtr.WriteEndElement();
		}

		/// <summary>
		/// Sets all defaults to the Properties via resolving the DefaultValueAttribute.
		/// Internally uses the attribute.
		/// </summary>
		public void SetDefaults()
		{
			PropertyInfo[] properties = this.GetType().GetProperties();
			for (int i = 0; i < properties.Length; i++)
			{
				// Only properties with a CategoryAttribute get enumerated
				object[] categoryAttributes = properties[i].GetCustomAttributes(typeof(CategoryAttribute), false);
				// Properties need exactly one CategoryAttribute and one DefaultValueAttribute.
				// Properties without a default keep their current value.
				if (categoryAttributes.Length == 1)
				{
					object[] defaultValueAttributes = properties[i].GetCustomAttributes(typeof(DefaultValueAttribute), false);
					if (defaultValueAttributes.Length == 1)
					{
						DefaultValueAttribute attr = (DefaultValueAttribute)defaultValueAttributes[0];
						object defaultValue = attr.Value;
						properties[i].SetValue(this, defaultValue, null);
					}
				}
			}
		}

		/// <summary>
		/// Gets the option data of all properties that have a CategoryAttribute.
		/// </summary>
		public XmlOptionData[] GetXmlOptionData(bool includeReadonly, bool includeHidden)
        {
            // The shared list is cleared, and ToArray returns a new array, so callers do not see
            // later refills.
            optlist.Clear();

            PropertyInfo[] properties = this.GetType().GetProperties();

            for (int i = 0; i < properties.Length; i++)
            {
                XmlOptionData xoData = new XmlOptionData();
                xoData.name = properties[i].Name;

                object[] objStuff = properties[i].GetCustomAttributes(typeof(CategoryAttribute), false);
                // Properties without exactly one CategoryAttribute are not options and are skipped
                // entirely.
                if (objStuff.Length == 1) {
                    xoData.category = ((CategoryAttribute)objStuff[0]).Category;

                    objStuff = properties[i].GetCustomAttributes(typeof(ReadOnlyAttribute), false);
                    if (objStuff.Length == 1)
                    {
                        ReadOnlyAttribute roa = (ReadOnlyAttribute)objStuff[0];
                        // A ReadOnly(true) property is dropped unless includeReadonly is set. If
                        // it is kept, the flag is recorded.
                        if (roa.IsReadOnly && !includeReadonly)
                            continue;

                        xoData.readOnly = roa.IsReadOnly;
                    }

                    objStuff = properties[i].GetCustomAttributes(typeof(BrowsableAttribute), false);
                    if (objStuff.Length == 1)
                    {
                        BrowsableAttribute ba = (BrowsableAttribute)objStuff[0];
                        // Browsable(false) marks an option as hidden. It is dropped unless
                        // includeHidden is set.
                        if (!ba.Browsable && !includeHidden)
                            continue;

                        xoData.hidden = !ba.Browsable;
                    }

                    objStuff = properties[i].GetCustomAttributes(typeof(DefaultValueAttribute), false);
                    if (objStuff.Length == 1)
                    {
                        DefaultValueAttribute dva = (DefaultValueAttribute)objStuff[0];
                        xoData.defaultValue = dva.Value;
                    }

                    // The value is read only after all filters pass, so filtered-out getters are
                    // never called.
                    xoData.value = properties[i].GetValue(this, null);
                    optlist.Add(xoData);
                }
            }

            return optlist.ToArray();
        }

        /// <summary>
        /// Gets the options without the extra meta-data.
        /// </summary>
        /// <param name="includeReadonly"></param>
        /// <param name="includeHidden"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetOptions(bool includeReadonly, bool includeHidden)
        {
            XmlOptionData[] all = GetXmlOptionData(includeReadonly, includeHidden);
            Dictionary<string, object> result = new Dictionary<string, object>();

            for (int i = 0; i < all.Length; i++)
                result.Add(all[i].name, all[i].value);

            return result;
        }

		/// <summary>
		/// Usually used from within the class to send an event specifying that options were changed.
		/// </summary>
		/// <param name="sender"></param>
		public void SendChanged(object sender)
		{
			// The event is raised only on this call. Setting properties or calling Load does not
			// raise it by itself.
			if (OnOptionsChanged != null)
				OnOptionsChanged(sender, new EventArgs());
		}

		#endregion

        private string GetAttr(XmlNode n, string name, string defaultValue)
        {
            XmlAttribute attr = n.Attributes[name];
            // A missing attribute yields the caller's default, which Load uses for the null and
            // length checks.
            if (attr == null)
                return defaultValue;

            return attr.Value;
        }

    }
}
