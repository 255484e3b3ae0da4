using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Reflection helpers that store every field of an object and of each base type below object,
	/// keyed so that equal field names on different levels do not collide.
	/// </summary>
	public static class SerializationUtil
	{
        /// <summary>
        /// DeclaredOnly makes each level return only its own fields, so walking BaseType visits
        /// every field exactly once.
        /// </summary>
        private const BindingFlags fieldFlags = (BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);

        public static void Serialize(SerializationInfo info, StreamingContext context, object obj)
        {
            string prefix = string.Empty;

            Type type = obj.GetType();
            while (type != typeof(object))
            {
                FieldInfo[] fields = type.GetFields(fieldFlags);

                foreach (FieldInfo field in fields)
                {
                    // A [NonSerialized] field is skipped, unless the context is Clone and the
                    // field carries CloneableAttribute.
                    if (!field.IsNotSerialized || 
                        (context.State == StreamingContextStates.Clone 
                        && field.GetCustomAttributes(typeof(CloneableAttribute), false).Length != 0))
                    {
                        info.AddValue(prefix + field.Name, field.GetValue(obj));
                    }
                }

                // Base-type fields are keyed "BaseName+field", for example "Item+m_Id", while the
                // most-derived type's fields have no prefix. Deserialize must build the same keys.
                prefix = type.BaseType.Name + '+';

                type = type.BaseType;
            }
        }

		public static void Deserialize(SerializationInfo info, StreamingContext context, object obj)
		{
			string prefix = string.Empty;

			Type type = obj.GetType();
			while (type != typeof(object))
			{
				FieldInfo[] fields = type.GetFields(fieldFlags);

				foreach (FieldInfo field in fields)
				{
                    if (!field.IsNotSerialized ||
                        (context.State == StreamingContextStates.Clone
                        && field.GetCustomAttributes(typeof(CloneableAttribute), false).Length != 0))
					{
						// A field that cannot be read does not abort the loop. It falls back to
						// the string conversion below, or else stays as it was.
						try
						{
							// get the value for the field using the prefix
							field.SetValue(obj, info.GetValue((prefix + field.Name), field.FieldType));
						}
						catch
						{
                            // for backwards compatibility before it was serialized as a string
                            // attempt to deserialize this field's value as a string
                            // and then convert it to an I18NString
                            // in case the type is really a string - catch an exception,
                            // which we want to ignore

                            bool success = false;

                            // The string fallback applies only to I18NString fields.
                            if (field.FieldType.Equals(typeof(I18NString)))
                            {
                                string stringValue = null;
                                try
                                {
                                    stringValue = info.GetValue((prefix + field.Name), typeof(string)) as string;
                                }
                                catch { }

                                // A null or empty stored string is not converted, so the field is
                                // left unassigned and logged.
                                if (!string.IsNullOrEmpty(stringValue))
                                {
                                    I18NString converted = I18NString.FromNativeString(stringValue);
                                    try
                                    {
                                        field.SetValue(obj, converted);
                                        success = true;
                                    }
                                    catch { }
                                }
                            }

                            if (!success)
                            {
                                LogManager.Log(LoggingLevel.Tracing, string.Format("Unable to deserialize field '{0}.{1}' (version={2}). Leaving unassigned.",
                                    type.Name,
                                    field.Name,
                                    GetVersion(info)));
                            }
						}
					}
				}

				// get ready for the next iteration since we will be using a different prefix and a different type
				prefix = type.BaseType.Name + '+';
				type = type.BaseType;
			}
		}

		/// <summary>
		/// When the SerializationInfo is generated, it populates AssemblyName with the assembly's FullName, not the simple name, so we 
		/// must parse out the version number.
		/// </summary>
		public static Version GetVersion(SerializationInfo info)
		{
			string fullName = info.AssemblyName;
			// Splitting "Name, Version=x, Culture=..." on ',' and '=' gives "Name", " Version",
			// "x", so index 2 holds the version text. A name without Version in second place
			// breaks this.
			string[] splitName = fullName.Split(new char[] { ',', '=' });
			return new Version(splitName[2]);
		}

		public static T CreateCopy<T>(T item)
		{
			MemoryStream memStream = new MemoryStream();
			BinaryFormatter formatter = new BinaryFormatter();

			formatter.Serialize(memStream, item);
			// The stream must be rewound, or Deserialize would start reading at the end.
			memStream.Position = 0;

			return (T)(formatter.Deserialize(memStream));
		}

		public static void SerializeToFile(object obj, string filename)
		{
			// FileMode.Create replaces any existing file.
			using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				BinaryFormatter f = new BinaryFormatter();

				f.Serialize(stream, obj);
			}
		}

		public static object DeserializeFromFile(string filename)
		{
			// FileMode.Open throws if the file does not exist.
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				BinaryFormatter f = new BinaryFormatter();

				return f.Deserialize(stream);
			}
		}
	}
}
