/*
 * Declares the option enums, small interfaces and delegate types used across the Json,
 * ObservableSupport, Serialization, Linq, Schema and Converters namespaces. Nothing here holds
 * logic, since the file contains only type declarations. Several enums are [Flags], so their
 * values are chosen as bits and each composite member equals the OR of its parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.ObservableSupport;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json
{
	/// <summary>
	/// IgnoreAndPopulate (3) is exactly Ignore (1) | Populate (2), so a flag test for either part
	/// is also true for IgnoreAndPopulate.
	/// </summary>
	[Flags]
	public enum DefaultValueHandling
	{
		Include = 0,
		Ignore = 1,
		Populate = 2,
		IgnoreAndPopulate = 3
	}

	/// <summary>
	/// All is 3, the union of Objects (1) and Arrays (2), while Auto is 4, a separate bit that All
	/// does not include, so All &amp; Auto is 0.
	/// </summary>
	[Flags]
	public enum TypeNameHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		Auto = 4,
		All = 3,
	}

	public interface IJsonLineInfo
	{
		bool HasLineInfo();

		int LineNumber { get; }
		int LinePosition { get; }
	}

	/// <summary>
	/// Ignore is 0, so an unset field of this type means Ignore.
	/// </summary>
	public enum MissingMemberHandling
	{
		Ignore = 0,
		Error = 1
	}

	public enum NullValueHandling
	{
		Include = 0,
		Ignore = 1
	}

	/// <summary>
	/// Auto is 0 and is therefore the value of an unset field of this type.
	/// </summary>
	public enum ObjectCreationHandling
	{
		Auto = 0,
		Reuse = 1,
		Replace = 2
	}

	/// <summary>
	/// All (3) equals Objects | Arrays, so a test for either bit is true when All is set.
	/// </summary>
	[Flags]
	public enum PreserveReferencesHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		All = 3
	}

	public enum ReferenceLoopHandling
	{
		Error = 0,
		Ignore = 1,
		Serialize = 2
	}

	public enum MemberSerialization
	{
		OptOut = 0,
		OptIn = 1
	}

	public enum Formatting
	{
		None = 0,
		Indented = 1
	}

	public enum ConstructorHandling
	{
		Default = 0,
		AllowNonPublicDefaultConstructor = 1
	}

	/// <summary>
	/// AllowNull and Always take the implicit values 1 and 2, following Default at 0.
	/// </summary>
	public enum Required
	{
		Default = 0,
		AllowNull,
		Always
	}
}

namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);

	public interface INotifyCollectionChanged
	{
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}

	public interface INotifyPropertyChanging
	{
		event PropertyChangingEventHandler PropertyChanging;
	}

	public enum NotifyCollectionChangedAction
	{
		Add = 0,
		Remove = 1,
		Replace = 2,
		Move = 3,
		Reset = 4
	}

	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

	public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}

namespace Newtonsoft.Json.Serialization
{
	public interface IContractResolver
	{
		JsonContract ResolveContract(Type type);
	}

	public interface IValueProvider
	{
		void SetValue(object target, object value);
		object GetValue(object target);
	}

	internal interface IMetadataTypeAttribute
	{
		Type MetadataClassType { get; }
	}
}

namespace Newtonsoft.Json.Linq
{
	public interface IJEnumerable<T> : IEnumerable, IEnumerable<T> where T : JToken
	{
		/// <summary>
		/// The indexer returns another IJEnumerable of tokens, so key lookups can be chained.
		/// </summary>
		IJEnumerable<JToken> this[object key] { get; }
	}
}

namespace Newtonsoft.Json.Schema
{
	public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);

	public enum UndefinedSchemaIdHandling
	{
		None = 0,
		UseTypeName = 1,
		UseAssemblyQualifiedName = 2
	}
}

namespace Newtonsoft.Json.Converters
{
	/// <summary>
	/// Local is 0, so an unset field of this type means Local.
	/// </summary>
	public enum JsonDateTimeSerializationMode
	{
		Local = 0,
		Utc = 1,
		Unspecified = 2,
		RoundtripKind = 3
	}

	// The package keeps its own IXmlNode internal, so this file needs one of its own.
	internal interface IXmlNode
	{
	}

	internal interface IXmlDeclaration : IXmlNode
	{
		string Version { get; }
		string Encoding { get; set; }
		string Standalone { get; set; }
	}

	internal interface IXmlElement : IXmlNode
	{
		void SetAttributeNode(IXmlNode attribute);

		string GetPrefixOfNamespace(string namespaceURI);
	}
}
