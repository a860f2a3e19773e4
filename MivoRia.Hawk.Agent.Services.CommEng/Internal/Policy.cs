using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal
{
  /// <summary>
  /// Base for policies whose public properties are filled from
  /// "&lt;Section&gt;&lt;delimiter&gt;&lt;Property&gt;" entries, with the section taken from the
  /// class name.
  /// </summary>
  internal abstract class Policy
  {
    protected IMicroservicePolicy MicroservicePolicy { get; private set; }
    protected string SectionName { get; private set; }

    protected void PopulateProperties(IEnumerable<KeyValuePair<string, string>> policySettings)
    {
      // Requires a non-null MicroservicePolicy; the base(null) constructors must not call this
      // method.
      var entryKeyDelimiter = MicroservicePolicy.EntryKeyDelimiter;
      var sectionPrefix = string.Format("{0}{1}", SectionName, entryKeyDelimiter);

      //
      // Select policy section (all entries prefixed with policy name)
      //

      var sectionEntries = (from kvp in policySettings select new
      {
        kvp,
        key = kvp.Key
      }
      ).Where(setting => setting.key.StartsWith(sectionPrefix)).Select(setting => new 
      { 
        PropertyName = setting.key.Split(entryKeyDelimiter)[1], 
        setting.kvp.Value 
      }
      );

      var policyType = GetType();

      foreach(var entry in sectionEntries)
      {
        // Only the second segment is used, so "Kestrel.A.B" targets property "A". An unknown
        // property name gives a null propInfo, and the entry is skipped.
        var propInfo = policyType.GetProperty(entry.PropertyName);

        if (propInfo == null)
        {
          continue;
        }

        var propType = propInfo.PropertyType;
        var propTypeIsNotString = (propType != typeof(string));
        var propTypeFound = true;
        dynamic propVal = null;

        if (propTypeIsNotString)
        {
          // Property is not string type, try to convert

          Func<string, object> propValConvert;

          // Types not in the table, such as bool, are silently left at their defaults.
          propTypeFound = TypeConversionTable.TryGetValue(propType, out propValConvert);

          if (propTypeFound)
          {
            // Convert throws on non-numeric text or out-of-range values, for example "70000" for
            // ushort.
            propVal = propValConvert(entry.Value);
          }
        }
        else
        {
          // Property is string type, assume no conversion
          propVal = entry.Value;
        }

        if (propTypeFound)
        {
          // Apply it
          propInfo.SetValue(this, propVal);
        }
      }
    }

    protected Policy(IMicroservicePolicy microservicePolicy)
    {
      MicroservicePolicy = microservicePolicy;
      SectionName = MakeSectionName();
    }

    private string MakeSectionName()
    {
      // The class name must end in "Policy", so "KestrelWebHostPolicy" gives "KestrelWebHost". A
      // shorter name makes Substring throw.
      var name = GetType().Name;
      var suffix = nameof(Policy);
      var suffixIndex = name.Length - suffix.Length;

      return (name.Substring(0, suffixIndex));
    }

    /// <summary>
    /// Integer types, and double read with the invariant culture; every other non-string property
    /// is skipped.
    /// </summary>
    private static readonly IDictionary<Type, Func<string, object>> TypeConversionTable = new Dictionary<Type, Func<string, object>>()
    {
      { typeof(byte),   val_ => Convert.ToByte(val_) },
      { typeof(sbyte),  val_ => Convert.ToSByte(val_) },
      { typeof(short),  val_ => Convert.ToInt16(val_) },
      { typeof(ushort), val_ => Convert.ToUInt16(val_) },
      { typeof(int),    val_ => Convert.ToInt32(val_) },
      { typeof(uint),   val_ => Convert.ToUInt32(val_) },
      { typeof(long),   val_ => Convert.ToInt64(val_) },
      { typeof(ulong),  val_ => Convert.ToUInt64(val_) },
      { typeof(double), val_ => Convert.ToDouble(val_, CultureInfo.InvariantCulture) }
    };
  }
}
