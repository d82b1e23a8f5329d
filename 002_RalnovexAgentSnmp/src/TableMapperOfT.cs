namespace Ralnovex.Agent.Snmp
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;
	using Lextm.SharpSnmpLib;

	///<summary>
	///Converts a strongly-typed table entry to variable list and vice versa.
	///</summary>
	public sealed class TableMapper<T> : TableMapper, IMapper<T> where T : new()
	{
		private readonly Dictionary<ObjectIdentifier, object> defaultValues;
		private readonly PropertyBinding<TableIndexAttribute> indexBinding;
		private readonly ITableIndexConverter indexConverter;
		private readonly List<PropertyBinding<OidAttribute>> propertyBindings;

		///<summary>
		///Creates a new instance of the <see cref="TableMapper&lt;T&gt;"/>.
		///</summary>
		///<param name="indexConverter">Converts from a unsigned 32-bit index to the type of the target table index property.</param>
		///<exception cref="ArgumentNullException">The index converter is null.</exception>
		///<exception cref="InvalidOperationException">
		///Type does not have the required <see cref="TableAttribute" /> attribute -or- the index property is unknown.
		///</exception>
		public TableMapper(ITableIndexConverter indexConverter)
		{
			if (indexConverter == null)
			{
				throw new ArgumentNullException("indexConverter");
			}

			this.indexConverter = indexConverter;

			Type type = typeof(T);

			this.Table = type.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault() as TableAttribute;

			if (this.Table == null)
			{
				throw new InvalidOperationException("Type does not have the required TableAttribute: " + type);
			}

			List<PropertyInfo> properties =
				type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
					.Where(p => p.CanRead && p.CanWrite).ToList();

			List<PropertyBinding<TableIndexAttribute>> indexProperty =
				properties.Select(
					property =>
						new PropertyBinding<TableIndexAttribute>(
							property.GetCustomAttributes(typeof(TableIndexAttribute), true).FirstOrDefault() as TableIndexAttribute,
							property)).Where(binding => binding.Attribute != null).ToList();

			// There must be exactly one readable and writable public property marked TableIndex.
			// Zero or several properties are both rejected.
			if (indexProperty.Count != 1)
			{
				throw new InvalidOperationException("A table must have one index property.");
			}

			this.indexBinding = indexProperty.First();

			// The index type is checked at construction, so Map never meets an index property type
			// the converter does not support.
			if (!this.indexConverter.CanConvertTo(this.indexBinding.Property.PropertyType))
			{
				throw new InvalidOperationException(
					string.Format(
						"The table index property type is not supported: {0}", this.indexBinding.Property.PropertyType));
			}

			// We must grab these in the order defined as this is the order of the output of selects on the type
			this.propertyBindings =
				properties.Select(
					property =>
						new PropertyBinding<OidAttribute>(
							property.GetCustomAttributes(typeof(OidAttribute), true).FirstOrDefault() as OidAttribute,
							property)).Where(binding => binding.Attribute != null).ToList();

			this.Variables =
				this.propertyBindings.Select(
					binding =>
						new Variable(new ObjectIdentifier(binding.Attribute.Oid), null)).ToList();

			// Building the selector here makes the same-length rule apply to the column OIDs. A
			// type whose OID attributes differ in length fails at construction.
			this.Selector = new TableIndexSelector(this.Variables);

			// Defaults are keyed by column OID. Two properties with the same Oid would make
			// ToDictionary throw ArgumentException.
			this.defaultValues =
				this.propertyBindings.Select(
					binding =>
						new
						{
							binding,
							DefaultValue = binding.Property.GetCustomAttribute<DefaultValueAttribute>(true)
						}).Where(defaultBinding => defaultBinding.DefaultValue != null).ToDictionary(
							defaultBinding => new ObjectIdentifier(defaultBinding.binding.Attribute.Oid),
							bindingAttribute => bindingAttribute.DefaultValue.Value);
		}

		///<summary>
		///Maps an SNMP set of variables to a type.
		///This is normally called to handle parsed data from a response.
		///</summary>
		///<param name="variables">The variables received from a response.</param>
		///<returns>An instance of type T with values filled in from the variables.</returns>
		///<exception cref="KeyNotFoundException">A variable is not found and a default value is not set for the property.</exception>
		public T Map(IList<Variable> variables)
		{
			T instance = new T();

			// With no variables, the index property keeps its default value. Every column then
			// needs a default, or KeyNotFoundException is thrown below.
			if (variables.Count > 0)
			{
				// The row index is taken from the first variable only. All variables in a row are
				// assumed to share the same index suffix.
				uint[] numericIndex = this.Selector.GetIndex(variables.First());
				object index = this.indexConverter.Convert(numericIndex, this.indexBinding.Property.PropertyType);
				this.indexBinding.Property.SetValue(instance, index);
			}

			if (this.propertyBindings.Count == 0)
			{
				return instance;
			}

			// Multiple of the same variable may actually be returned. Use the first unique.
			IDictionary<ObjectIdentifier, Variable> uniqueVariables = variables.GroupBy(variable => variable.Id).Select(group => group.First()).ToList().ToMapping(this.Selector);

			foreach (PropertyBinding<OidAttribute> binding in this.propertyBindings)
			{
				ObjectIdentifier oid = new ObjectIdentifier(binding.Attribute.Oid);

				Variable var;
				if (!uniqueVariables.TryGetValue(oid, out var))
				{
					object value;
					// A default from DefaultValueAttribute is assigned as is, with no type
					// conversion. Its type must therefore already match the property type, or
					// SetValue throws.
					if (!this.defaultValues.TryGetValue(oid, out value))
					{
						throw new KeyNotFoundException("Could not find variable, and no default value specified: " + binding.Attribute);
					}

					binding.Property.SetValue(instance, value);
				}
				else
				{
					object value = TableConverter.ConvertData(var.Data, binding.Property);
					binding.Property.SetValue(instance, value);
				}
			}

			return instance;
		}

		///<summary>
		///Maps an instance of T to a VarbinLis.
		///This is used to handle set requests.
		///</summary>
		///<param name="row">The row.</param>
		///<returns>The list of variables to be set.</returns>
		///<exception cref="ArgumentNullException">The row is null.</exception>
		public IList<Variable> Map(T row)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}

			object indexValue = this.indexBinding.Property.GetValue(row);
			// The index is converted with TableConverter, not with the injected converter. Only
			// primitives, uint[] and PhysicalAddress are accepted here.
			uint[] index = TableConverter.ConvertIndex(indexValue);

			List<Variable> variables =
				this.propertyBindings.Select(
					binding =>
					{
						ObjectIdentifier id = new ObjectIdentifier(binding.Attribute.Oid);
						object value = binding.Property.GetValue(row);

						// A null property value throws ArgumentNullException, so every mapped
						// property must be set before writing.
						ISnmpData data = TableConverter.ConvertValue(value);

						// The index is appended to the column OID to address the row's cell.
						// Column 1.3.6.1.2.1.2.2.1.2 with index 5 becomes 1.3.6.1.2.1.2.2.1.2.5.
						id = id.Append(index);
						return new Variable(id, data);
					}).ToList();

			return variables;
		}

		// Describes the type (e.g, property info) and attribute (e.g, OidAttibute) for a field.
		[DebuggerDisplay("{Property.Name} {Attribute}")]
		private sealed class PropertyBinding<TAttribute> where TAttribute : Attribute
		{
			public PropertyBinding(TAttribute attribute, PropertyInfo property)
			{
				this.Attribute = attribute;
				this.Property = property;
			}

			public TAttribute Attribute { get; private set; }

			public PropertyInfo Property { get; private set; }
		}
	}
}
