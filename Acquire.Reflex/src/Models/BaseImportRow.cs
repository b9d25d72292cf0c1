/*
 * Turns annotated row classes into import definitions and row values by reflection.
 * GetImportProperties collects each public property that carries ImportFieldAttribute and orders
 * them by the attribute's Sequence. SourceFields and CreateImportObject use that list to declare a
 * compound's field names and element types. FillData walks the same list on an instance and emits
 * one value per field in the same order, so the declared columns and the filled values line up.
 * SectionTypesPresent records which sections have rows to import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Acquire.Library.Database;
using Acquire.Library.Integration;

namespace Acquire.Reflex.Models
{
	public abstract class BaseImportRow
	{
		/// <summary>
		/// Each key is the attribute's FieldName, or the property name when FieldName is null; if
		/// two fields resolve to the same name, Add throws.
		/// </summary>
		public static Dictionary<string, ElementType> SourceFields(Type type)
		{
			Dictionary<string, ElementType> data = new Dictionary<string, ElementType>();
			Dictionary<PropertyInfo, ImportFieldAttribute> fields = GetImportProperties(type); // get the properties with attribute ImportField
			foreach (KeyValuePair<PropertyInfo, ImportFieldAttribute> field in fields)
			{
				data.Add(field.Value.FieldName ?? field.Key.Name, field.Value.ElementType);
			} // Add to dictionary the name and its element type
			return data;
		}

		public static Dictionary<PropertyInfo, ImportFieldAttribute> GetImportProperties(Type type)
		{
			Dictionary<PropertyInfo, ImportFieldAttribute> data = new Dictionary<PropertyInfo, ImportFieldAttribute>();
			foreach (PropertyInfo info in type.GetProperties())
			{
				// A property that carries the attribute more than once would be added twice, and
				// the second Add throws on the duplicate key.
				foreach (ImportFieldAttribute attribute in info.GetCustomAttributes(typeof(ImportFieldAttribute), true).OfType<ImportFieldAttribute>())
				{
					data.Add(info, attribute);
				}
			}
			return data.OrderBy(o => o.Value.Sequence).ToDictionary(o => o.Key, o => o.Value); // this orders the fields into the right sequence (by using the Sequence field)
		}

		public static ImportCompoundDefinition CreateImportObject(string objectId, Type rowType, ReflexIntegrationSectionTypes section)
		{
			// For example, objectId "Reflex" and section DeviGyroSurveys give the compound name
			// "Reflex.DeviGyroSurveys".
			ImportCompoundDefinition compound = new ImportCompoundDefinition($"{objectId}.{section}");
            foreach (KeyValuePair<string, ElementType> kvp in SourceFields(rowType)) // SourceFields returns a dictionary of the fields and their corresponding element types
            {
                compound.Fields.Add(kvp.Key, kvp.Value); // this fills the ImportCompoundDefinition Fields, using the Key, with the corresponding value from the Dictionary SourceFields
            }
            return compound;
		}

		public static void SectionTypesPresent<TRowType>(List<ReflexIntegrationSectionTypes> types, IEnumerable<TRowType> rows, ReflexIntegrationSectionTypes? sectionType = null) where TRowType : BaseImportRow
		{
			// Null rows count as empty, so nothing is added. A section type is added at most once;
			// it comes from sectionType when one is given, and otherwise from the row type's
			// SectionType().
			if ((rows ?? Enumerable.Empty<TRowType>()).Any())
			{
				ReflexIntegrationSectionTypes type = sectionType ?? typeof(TRowType).SectionType();
				if (!types.Contains(type))
				{
					types.Add(type);
				}
			}
		}

		public virtual void FillData(ImportCompoundDefinition compound, Dictionary<Type, object> parents)
		{
			ImportCompoundObject compoundObject = new ImportCompoundObject(compound);
			Dictionary<PropertyInfo, ImportFieldAttribute> fields = GetImportProperties(GetType());
			foreach (KeyValuePair<PropertyInfo, ImportFieldAttribute> field in fields)
			{
				object value = field.Key.GetValue(this);
				// For a ParentField named DrillholeName or ProjectName, the row's own value is
				// replaced by the parent's. parents must then hold an entry under that exact type,
				// or the lookup throws.
				if (field.Value.ParentField)
				{
					if (field.Key.Name.Equals("DrillholeName"))
					{
						value = ((Drillhole)parents[typeof(Drillhole)]).DrillholeName;
					}
					else if (field.Key.Name.Equals("ProjectName"))
					{
						value = ((Project)parents[typeof(Project)]).ProjectName;
					}
				}
				AddColumn(compoundObject, value, field.Key, field.Value);
			}
			compoundObject.Compound.AddValues(compoundObject);
		}

		protected void AddColumn(ImportCompoundObject importCompoundObject, object columnValue, PropertyInfo info, ImportFieldAttribute attribute)
		{
			ImportCompoundObjectValue value = new ImportCompoundObjectValue(importCompoundObject) { Value = SetValue(columnValue, info, attribute) };
			importCompoundObject.Values.Add(value);
		}

		/// <summary>
		/// Returns the value unchanged; an override can convert it before AddColumn stores it.
		/// </summary>
		protected virtual object SetValue(object value, PropertyInfo info, ImportFieldAttribute attribute)
		{
			if (attribute.CastToEnum != null)
			{
			}
			return value;
		}
	}
}
