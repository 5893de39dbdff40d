using System;
using System.Collections.Generic;
using System.Reflection;
using SpmEngine;

namespace SpmGuiExe
{
	/// <summary>
	/// Loads and saves the EnvOptions fields marked [SavedField(name, section)]: each one is a
	/// value named name under the registry key section of the program's root key. A missing
	/// value leaves the field as it is.
	/// </summary>
	internal class OptionsLoader
	{
		/// <summary>
		/// The EnvOptions fields marked [SavedField], with their attribute.
		/// </summary>
		private static IEnumerable<KeyValuePair<FieldInfo, SavedFieldAttribute>> SavedFields()
		{
			foreach (FieldInfo field in typeof(EnvOptions).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				SavedFieldAttribute saved = (SavedFieldAttribute)Attribute.GetCustomAttribute(field, typeof(SavedFieldAttribute));
				if (saved != null)
					yield return new KeyValuePair<FieldInfo, SavedFieldAttribute>(field, saved);
			}
		}

		public void Load()
		{
			EnvOptions options = EnvOptions.Inst;
			foreach (KeyValuePair<FieldInfo, SavedFieldAttribute> pair in SavedFields())
			{
				FieldInfo field = pair.Key;
				SavedFieldAttribute saved = pair.Value;
				using (RegistryWork reg = new RegistryWork(saved.Section))
				{
					object value = field.GetValue(options);
					if (field.FieldType == typeof(bool))
						value = reg.GetBool(saved.Name, (bool)value);
					else if (field.FieldType == typeof(int))
						value = reg.GetInt(saved.Name, (int)value);
					else if (field.FieldType == typeof(string))
						value = reg.GetString(saved.Name, (string)value);
					field.SetValue(options, value);
				}
			}
		}

		public void Save()
		{
			EnvOptions options = EnvOptions.Inst;
			foreach (KeyValuePair<FieldInfo, SavedFieldAttribute> pair in SavedFields())
			{
				using (RegistryWork reg = new RegistryWork(pair.Value.Section))
				{
					reg.SetValue(pair.Value.Name, pair.Key.GetValue(options));
				}
			}
		}
	}
}
