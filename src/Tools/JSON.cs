/*
 * Converts between objects and the nested dictionaries and lists that MiniJSON produces and
 * consumes. Fields and properties marked with JsonSerializableAttribute are found by reflection,
 * and each raw value is coerced by AutoCastJsonValue before it is assigned: longs to int, float or
 * double, upper snake case strings to enum members, lists to arrays or read-only collections,
 * dictionaries to vectors or new objects. Serializing walks the same attributes back, writing
 * enums in upper snake case. A member's JSON key defaults to its name in lower camel case.
 * JsonHelper and the NoThrow readers give typed lookups that fall back to null or a default.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace Tools
{
  /// <summary>
  /// Typed lookups into a parsed JSON object that give null for a null dictionary, a missing key or
  /// a value of another type.
  /// </summary>
  public static class JsonHelper
  {
    public static T GetTypedValue<T>(this Dictionary<string, object> jsonDict, string keyName) where T : class
		{
			T result = null;
			object obj;
			if (jsonDict != null && jsonDict.TryGetValue(keyName, out obj))
			{
				// The as operator yields null on a type mismatch instead of throwing.
				result = obj as T;
			}
			return result;
		}

		public static Dictionary<string, object> GetDictionnaryValue(this Dictionary<string, object> jsonDict, string keyName)
		{			
			return GetTypedValue<Dictionary<string, object>>(jsonDict, keyName);
		}

		public static List<object> GetArrayValue(this Dictionary<string, object> jsonDict, string keyName)
		{			
			return GetTypedValue<List<object>>(jsonDict, keyName);
		}
    
    /// <summary>
    /// Only a boxed long is accepted; a double such as 3.0, or a value boxed as int, gives null.
    /// </summary>
    public static int? GetIntValue(this Dictionary<string, object> jsonDict, string keyName)
		{
			int? result = null;
			object obj;
			if (jsonDict != null && jsonDict.TryGetValue(keyName, out obj) && obj is long)
			{
				result = (int)((long)obj);
			}
			return result;
		}
  }

  /// <summary>
  /// Marks a field or property for the reflection serializer; a null name is stored as empty, and
  /// an empty name means the member name in lower camel case is the JSON key.
  /// </summary>
  public class JsonSerializableAttribute : Attribute
  {
    public JsonSerializableAttribute()
    {
      SerializationName = string.Empty;
    }

    public JsonSerializableAttribute(string serializationName)
    {
      SerializationName = serializationName ?? string.Empty;
    }

    public string SerializationName { get; private set; }
  }

  /// <summary>
  /// Marks a member that may be absent: when reading, a missing key leaves the member untouched
  /// instead of assigning a default; when writing, zero numbers, false, zero vectors and empty
  /// collections are left out.
  /// </summary>
  public class JsonSerializableOptionalAttribute : JsonSerializableAttribute
  {
    public JsonSerializableOptionalAttribute() : base() { }

    public JsonSerializableOptionalAttribute(string serializationName) : base(serializationName) { }
  }

  /// <summary>
  /// Goes on an enum type; the prefix is stripped after the JSON string is turned into camel case,
  /// so it must be given in that form: prefix "Col" with "COL_RED" gives "ColRed", then "Red".
  /// </summary>
  public class JsonEnumPrefixAttribute : Attribute
  {
    public JsonEnumPrefixAttribute(string prefix)
    {
      Prefix = prefix ?? string.Empty;
    }

    public string Prefix { get; private set; }
  }

  public static class JsonSerialization
  {
    /// <summary>
    /// Empty source used by GetDefaultValue, so that a newly created object gets each non-optional
    /// member set to its type's default.
    /// </summary>
    private static Dictionary<string, object> EmptyJsonObject = new Dictionary<string, object>();

    /// <summary>
    /// Unity JSON utility can't serialize root array, we have to use a dummy wrapper
    /// </summary>
    [System.Serializable]
    class UnityArrayWrapper<T>
    {
      public T[] array;
    }
    
    public static T[] GetUnityJsonArray<T>(string json)
    {
      // Example: "[1,2]" becomes { "array": [1,2]}, which JsonUtility can read into the wrapper's
      // array field.
      string wrappedJsonStr = "{ \"array\": " + json + "}";
      UnityArrayWrapper<T> wrapper = UnityEngine.JsonUtility.FromJson<UnityArrayWrapper<T>>(wrappedJsonStr);
      return wrapper.array;
    }

    public static string SerializeToJson(this object obj)
    {
      return MiniJSON.Json.Serialize(obj);
    }
    
    /// <summary>
    /// Null or empty input returns null before reaching MiniJSON.
    /// </summary>
    public static object DeserializeJson(string jsonStr, string debugName = null)
    {
      if (string.IsNullOrEmpty(jsonStr))
      {
        return null;
      }
      
      return MiniJSON.Json.Deserialize(jsonStr);
    }

    public static UnityEngine.Vector2 ReadVector2NoThrow(Dictionary<string, object> jsonDict, string keyName, UnityEngine.Vector2 defaultValue = new UnityEngine.Vector2())
    {
      // An absent key, like a present value that is not an object, falls back to defaultValue.
      Dictionary<string, object> jsonSubDict = jsonDict.GetDictionnaryValue(keyName);
      if(jsonSubDict == null) return defaultValue;
      else return ReadVector2NoThrow(jsonSubDict, defaultValue);
    }

    /// <summary>
    /// Each missing or mistyped coordinate falls back to the matching coordinate of defaultValue:
    /// {"x":2} with default (5,7) gives (2,7), with a warning logged for y.
    /// </summary>
    public static UnityEngine.Vector2 ReadVector2NoThrow(Dictionary<string, object> jsonDict, UnityEngine.Vector2 defaultValue = new UnityEngine.Vector2())
    {
      float x = ReadValueNoThrow(jsonDict, "x", defaultValue.x);
      float y = ReadValueNoThrow(jsonDict, "y", defaultValue.y);
      return new UnityEngine.Vector2(x, y);
    }

    public static UnityEngine.Vector3 ReadVector3NoThrow(Dictionary<string, object> jsonDict, string keyName, UnityEngine.Vector3 defaultValue = new UnityEngine.Vector3())
    {
      Dictionary<string, object> jsonSubDict = jsonDict.GetDictionnaryValue(keyName);
      if(jsonSubDict == null) return defaultValue;
      else return ReadVector3NoThrow(jsonSubDict, defaultValue);
    }
    
    public static UnityEngine.Vector3 ReadVector3NoThrow(Dictionary<string, object> jsonDict, UnityEngine.Vector3 defaultValue = new UnityEngine.Vector3())
    {
      float x = ReadValueNoThrow(jsonDict, "x", defaultValue.x);
      float y = ReadValueNoThrow(jsonDict, "y", defaultValue.y);
      float z = ReadValueNoThrow(jsonDict, "z", defaultValue.z);
      return new UnityEngine.Vector3(x, y, z);
    }

	  /// <summary>
	  /// Looks up keyName, converts the raw value toward T with AutoCastJsonValue, and returns
	  /// defaultValue when the key is missing, the value is null, or the converted value is still
	  /// not a T; verbose only controls the warnings.
	  /// </summary>
	  public static T ReadValueNoThrow<T>(Dictionary<string, object> jsonDict, string keyName, T defaultValue = default(T), bool verbose = true)
    {
      object obj;
      // TryGetValue leaves obj null on a miss, so a missing key and an explicit JSON null take the
      // same path.
      jsonDict.TryGetValue(keyName, out obj);

      if(obj != null)
      {
        obj = AutoCastJsonValue(obj, typeof(T), verbose);
      }

      if(obj == null)
      {
        if (verbose)
        {
          UnityEngine.Debug.LogWarning("No value for " + keyName);
        }
        return defaultValue;
      }

      // A failed conversion leaves the raw value, such as the string "abc" for an int, and it ends
      // up here.
      if(!(obj is T))
      {
        if (verbose)
        {
          UnityEngine.Debug.LogWarningFormat("Invalid type for {0}: {1} expected but got {2}\nValue: {3}", keyName, typeof(T), obj.GetType(), obj);
        }
        return defaultValue;
      }

      return (T)obj;
    }
    
    /// <summary>
    /// Assigns each attributed instance field, then each attributed property, from jsonDict, and
    /// runs IJsonDeserializeCallback only after all of them are set, so the callback can rely on
    /// their values.
    /// </summary>
    public static void DeserializeFlaggedProperties(object obj, Dictionary<string, object> jsonDict, bool verbose = true)
    {
      if(obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      if(jsonDict == null)
      {
        throw new ArgumentNullException("jsonDict");
      }

      BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

      var fields = (from f in obj.GetType().GetFields(flags) select f);
      foreach (FieldInfo field in fields)
      {
        TrySetMemberFromDict(jsonDict, obj, field, verbose);
      }

      var properties = (from p in obj.GetType().GetProperties(flags) select p);
      foreach (PropertyInfo property in properties)
      {
        TrySetMemberFromDict(jsonDict, obj, property, verbose);
      }

      IJsonDeserializeCallback jsonCallback = obj as IJsonDeserializeCallback;
      if(jsonCallback != null)
      {
        jsonCallback.OnJsonDeserialize();
      }
    }
    
    /// <summary>
    /// obj is boxed, so for a struct T the values are written into the boxed copy, not into the
    /// caller's variable.
    /// </summary>
    public static void DeserializeFlaggedProperties<T>(T obj, Dictionary<string, object> jsonDict, bool verbose = true)
    {
      DeserializeFlaggedProperties((object)obj, jsonDict, verbose);
    }

    /// <summary>
    /// Builds one new T per dictionary element; elements that are not dictionaries, nulls included,
    /// are skipped by OfType, so the array can be shorter than jsonArr.
    /// </summary>
    public static T[] DeserializeFlaggedPropertiesToArray<T>(this IList<object> jsonArr, bool pruneNulls = true, bool verbose = true) where T : new()
    {
      if(jsonArr == null)
      {
        throw new ArgumentNullException("jsonArr");
      }

      var results = jsonArr.OfType<Dictionary<string, object>>().Select(delegate(Dictionary<string, object> d){
        var o = new T();
        DeserializeFlaggedProperties(o, d, verbose);
        return o;
      });
      
      if(pruneNulls)
      {
        results = results.Where(a => a != null);
      }

      return results.ToArray();
    }

    /// <summary>
    /// Vectors become x, y and z entries; any other object becomes a dictionary of its attributed
    /// public fields, then public properties, so non-public members are not written.
    /// </summary>
    public static Dictionary<string, object> SerializeFlaggedProperties(this object obj)
    {
      if(obj is UnityEngine.Vector2)
      {
        UnityEngine.Vector2 vec2 = (UnityEngine.Vector2)obj;
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("x", vec2.x);
        dict.Add("y", vec2.y);
        return dict;
      }

      if(obj is UnityEngine.Vector3)
      {
        UnityEngine.Vector3 vec3 = (UnityEngine.Vector3)obj;
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("x", vec3.x);
        dict.Add("y", vec3.y);
        dict.Add("z", vec3.z);
        return dict;
      }

      Dictionary<string, object> jsonDict = new Dictionary<string, object>();
      
      foreach(FieldInfo field in obj.GetType().GetFields())
      {
        AddMemberToDict(jsonDict, obj, field);
      }
      
      foreach(PropertyInfo property in obj.GetType().GetProperties())
      {
        AddMemberToDict(jsonDict, obj, property);
      }
      
      return jsonDict;
    }

    /// <summary>
    /// Null elements stay null; any element other than a string, primitive or enum goes through the
    /// object overload.
    /// </summary>
    public static List<object> SerializeFlaggedProperties(System.Collections.IEnumerable obj)
    {
      List<object> results = new List<object>();
      
      foreach(object o in obj)
      {
        if(o == null)
        {
          results.Add(null);
        }
        else if(o is string || o.GetType().IsPrimitive || o.GetType().IsEnum)
        {
          // Strings, numbers and enums are written as members are, enums in upper snake case.
          results.Add(o.GetType().IsEnum ? ToSnakeCaseUpper(o.ToString()) : o);
        }
        else
        {
          results.Add(SerializeFlaggedProperties(o));
        }
      }

      return results;
    }

    /// <summary>
    /// Inserts an underscore before each uppercase letter except the first and uppercases all:
    /// "DarkRed" gives "DARK_RED".
    /// </summary>
    private static string ToSnakeCaseUpper(string camelCaseName)
    {
      return string.Concat(camelCaseName.Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + char.ToUpperInvariant(x) : char.ToUpperInvariant(x).ToString()).ToArray());
    }
    
    /// <summary>
    /// Without underscores only the first letter's case changes: "MyField" with smallFirstLetter
    /// gives "myField". With underscores each non-empty piece has its first letter changed and the
    /// pieces are joined: "dark_red" gives "DarkRed", or "darkred" when smallFirstLetter is set.
    /// </summary>
    private static string ToCamelCase(string snakeName, bool smallFirstLetter = false)
    {
      if(snakeName.Length > 0)
      {
        if(snakeName.IndexOf('_') < 0)
        {
          char firstChar = smallFirstLetter ? char.ToLowerInvariant(snakeName[0]) : char.ToUpperInvariant(snakeName[0]);
          
          if(firstChar == snakeName[0])
          {
            return snakeName;
          }
          
          return firstChar + snakeName.Substring(1, snakeName.Length - 1);
        }

        return snakeName.Split(new string[]{"_"}, StringSplitOptions.RemoveEmptyEntries).Select(delegate(string s, int i){
          char firstChar = smallFirstLetter ? char.ToLowerInvariant(s[0]) : char.ToUpperInvariant(s[0]);
          if(firstChar == s[0])
          {
            return s;
          }
          else
          {
            return firstChar + s.Substring(1, s.Length - 1);
          }
        }).Aggregate(delegate(string s1, string s2){
          return s1 + s2;
        });
      }

      return snakeName;
    }
    
    /// <summary>
    /// Tries, in order: vectors from dictionaries, arrays and read-only collections from lists,
    /// enums from strings, long to int, float or double, double to float, and any other dictionary
    /// into a new wantedType. When no rule applies or the input has another shape, the value comes
    /// back unchanged and the caller checks its type.
    /// </summary>
    private static object AutoCastJsonValue(object obj, Type wantedType, bool verbose)
    {
      if(wantedType == typeof(UnityEngine.Vector2) || wantedType == typeof(UnityEngine.Vector3))
      {
        Dictionary<string, object> objDict = obj as Dictionary<string, object>;

        if(objDict != null)
        {
          if(wantedType == typeof(UnityEngine.Vector2))
          {
            obj = ReadVector2NoThrow(objDict);
          }
          else
          {
            obj = ReadVector3NoThrow(objDict);
          }
        }
      }
      else if(wantedType.IsArray || wantedType.Name.StartsWith("ReadOnlyCollection`1") || wantedType.Name.StartsWith("Dictionary`1"))
      {
        List<object> objList = obj as List<object>;
        
        if(objList != null)
        {
          // For a read-only collection the element type is its first generic argument.
          Type eltType = wantedType.IsArray ? wantedType.GetElementType() : wantedType.GetGenericArguments()[0];
          Array arr = Array.CreateInstance(eltType, objList.Count);
          
          for(int i = 0 ; i < objList.Count ; i++)
          {
            // Elements convert recursively, so a list of lists can fill a jagged array.
            arr.SetValue(AutoCastJsonValue(objList[i], eltType, verbose), i);
          }
          
          if(wantedType.IsArray)
          {
            obj = arr;
          }
          else
          { // ReadOnlyCollection
            Type rocType = typeof(ReadOnlyCollection<>).MakeGenericType(new Type[]{eltType});
            obj = Activator.CreateInstance(rocType, new object[]{ arr });
          }
        }
      }
      else if(wantedType.IsEnum)
      {
        // Only strings are mapped; a numeric JSON value for an enum is returned as it came.
        string strValue = obj as string;
        
        if(strValue != null)
        {
          // Example: "DARK_RED" becomes "dark_red" and then "DarkRed", which must equal an enum
          // name exactly.
          string name = ToCamelCase(strValue.ToLowerInvariant());

          JsonEnumPrefixAttribute prefixAtt = wantedType.GetCustomAttributes(false).OfType<JsonEnumPrefixAttribute>().FirstOrDefault();

          if(prefixAtt != null && prefixAtt.Prefix != null)
          {
            if(name.StartsWith(prefixAtt.Prefix))
            {// As we have a prefix, the enum name in import json should match the rest of the string
              name = name.Substring(prefixAtt.Prefix.Length);
            }
          }

          // Matching by position works because Enum.GetNames and Enum.GetValues list members in
          // the same order.
          int index = Array.IndexOf(Enum.GetNames(wantedType), name);
          
          if(index >= 0)
          {
            obj = Enum.GetValues(wantedType).GetValue(index);
          }
          else
          {
            // On no match obj stays a string, so the caller sees a type mismatch and keeps or uses
            // its default.
            UnityEngine.Debug.LogError("No match for enum value: " + strValue + " for type " + wantedType);
          }
        }
      }
      else if(obj is long && wantedType == typeof(int))
      {
        obj = (int)(long)obj;
      }
      else if(obj is long && wantedType == typeof(float))
      {
        obj = (float)(long)obj;
      }
      else if(obj is long && wantedType == typeof(double))
      {
        obj = (double)(long)obj;
      }
      else if(obj is double && wantedType == typeof(float))
      {
        obj = (float)(double)obj;
      }
      else if (wantedType != typeof(object) && wantedType != obj.GetType())
      {
        Dictionary<string, object> objDict = obj as Dictionary<string, object>;

        if (objDict != null)
        {// Oh Dict, please stop here, it's easier to heat the world than do getting generics to work for this case
          obj = Activator.CreateInstance(wantedType);
          DeserializeFlaggedProperties(obj, objDict);
        }
      }
      
      return obj;
    }

    /// <summary>
    /// Supplies the value for a non-optional member whose key is missing: zero vectors, empty
    /// arrays or read-only collections, the first enum value in Enum.GetValues order, zero numbers,
    /// an empty string, null for object, or a new instance of any other type.
    /// </summary>
    private static object GetDefaultValue(Type wantedType)
    {
      if(wantedType == typeof(UnityEngine.Vector2))
      {
        return new UnityEngine.Vector2();
      }
      else if(wantedType == typeof(UnityEngine.Vector3))
      {
        return new UnityEngine.Vector3();
      }
      else if(wantedType.IsArray || wantedType.Name.StartsWith("ReadOnlyCollection`1"))
      {
        Type eltType = wantedType.IsArray ? wantedType.GetElementType() : wantedType.GetGenericArguments()[0];
        Array arr = Array.CreateInstance(eltType, 0);
        
        if(wantedType.IsArray)
        {
          return arr;
        }
        else
        { // ReadOnlyCollection
          Type rocType = typeof(ReadOnlyCollection<>).MakeGenericType(new Type[]{eltType});
          return Activator.CreateInstance(rocType, new object[]{ arr });
        }
      }
      else if(wantedType.IsEnum)
      {
        return Enum.GetValues(wantedType).GetValue(0);
      }
      else if(wantedType == typeof(int))
      {
        return 0;
      }
      else if(wantedType == typeof(float))
      {
        return (float)0;
      }
      else if(wantedType == typeof(double))
      {
        return (double)0;
      }
      else if(wantedType == typeof(string))
      {
        return string.Empty;
      }
      else if (wantedType != typeof(object))
      {
        // Reading the empty dictionary sends each non-optional member of the new object through
        // this method in turn, with warnings off.
        object obj = Activator.CreateInstance(wantedType);
        // Apply defaults
        DeserializeFlaggedProperties(obj, EmptyJsonObject, false);
        return obj;
      }
      else
      {
        return null;
      }
    }
    
    /// <summary>
    /// Writes one attributed member under its JSON name; null values are never written, and
    /// optional members skip the zero-like values listed on JsonSerializableOptionalAttribute.
    /// </summary>
    private static void AddMemberToDict(Dictionary<string, object> jsonDict, object obj, MemberInfo memberInfo)
    {
      JsonSerializableAttribute att = memberInfo.GetCustomAttributes(false).FirstOrDefault(a => (a as JsonSerializableAttribute) != null) as JsonSerializableAttribute;
      
      if(att != null)
      {
        string jsonName = att.SerializationName;

        if(string.IsNullOrEmpty(jsonName))
        {
          jsonName = ToCamelCase(memberInfo.Name, true);
        }
        
        // Two members mapping to one key, such as a field "Score" and a property "score", log an
        // error and throw here instead of overwriting.
        if (jsonDict.ContainsKey(jsonName))
        {
          UnityEngine.Debug.LogError("Key already in dictionary: " + jsonName);
          throw new InvalidOperationException();
        }
        
        FieldInfo field = memberInfo as FieldInfo;
        PropertyInfo property = memberInfo as PropertyInfo;
        
        object menberValue = field != null ? field.GetValue(obj) : property.GetValue(obj, null);
        
        if(menberValue != null)
        {
          bool isPlainAttribute = !(att is JsonSerializableOptionalAttribute);

          if(menberValue is UnityEngine.Vector2 || menberValue is UnityEngine.Vector3)
          {
            bool add;
            if (isPlainAttribute)
              add = true;
            else if (menberValue is UnityEngine.Vector2)
              add = (UnityEngine.Vector2)menberValue != UnityEngine.Vector2.zero;
            else
              add = (UnityEngine.Vector3)menberValue != UnityEngine.Vector3.zero;

            if (add)
              jsonDict.Add(jsonName, SerializeFlaggedProperties(menberValue));
          }
          else if(menberValue is string || menberValue.GetType().IsValueType)
          {
            // Enums are written by name in upper snake case, which the enum branch of
            // AutoCastJsonValue reads back.
            if(menberValue.GetType().IsEnum)
            {
              menberValue = ToSnakeCaseUpper(menberValue.ToString());
            }

            bool isBool = menberValue is bool;
            // The "0" test covers each numeric zero, since 0, 0f and 0.0 all print as "0";
            // strings, enums included, are always written.
            if (isPlainAttribute
              || (menberValue is string)
              || (isBool && (bool)menberValue) || (!isBool && menberValue.ToString() != "0"))
            {// Omit default values
				jsonDict.Add(jsonName, menberValue);
            }
          }
          else if(menberValue is System.Collections.IEnumerable)
          {
            System.Collections.IEnumerable enumerable = menberValue as System.Collections.IEnumerable;

            // An optional collection is written only if a fresh enumerator yields at least one
            // element.
            bool hasValue = isPlainAttribute;
            if (!hasValue)
              hasValue = enumerable.GetEnumerator().MoveNext();

            if (hasValue)
              jsonDict.Add(jsonName, SerializeFlaggedProperties(enumerable));
          }
          else if (isPlainAttribute || (menberValue != null))
          {
            jsonDict.Add(jsonName, SerializeFlaggedProperties(menberValue));
          }
        }
      }
    }
    
    /// <summary>
    /// A missing or null value gives a plain member GetDefaultValue of its type and leaves an
    /// optional member untouched; any value is then converted with AutoCastJsonValue and assigned
    /// only if its runtime type equals the member type exactly.
    /// </summary>
    private static void TrySetMemberFromDict(Dictionary<string, object> jsonDict, object obj, MemberInfo memberInfo, bool verbose)
    {
      if(memberInfo.ReflectedType == typeof(Dictionary<string, string>))
      {
        UnityEngine.Debug.Log("stop");
      }
      JsonSerializableAttribute att = memberInfo.GetCustomAttributes(false).FirstOrDefault(a => (typeof(JsonSerializableAttribute).IsAssignableFrom(a.GetType()))) as JsonSerializableAttribute;
      
      if(att != null)
      {
        string jsonName = att.SerializationName;

        if(string.IsNullOrEmpty(jsonName))
        {
          jsonName = ToCamelCase(memberInfo.Name, true);
        }

        object jsonValue;
        jsonDict.TryGetValue(jsonName, out jsonValue);
          FieldInfo field = memberInfo as FieldInfo;
          PropertyInfo property = memberInfo as PropertyInfo;

          Type wantedType = field != null ? field.FieldType : property.PropertyType;

          if(jsonValue == null && !(att is JsonSerializableOptionalAttribute))
          {
            if (verbose)
              UnityEngine.Debug.LogWarning("No value for " + jsonName);
            
            jsonValue = GetDefaultValue(wantedType);
          }
          
          if(jsonValue != null)
          {
            jsonValue = AutoCastJsonValue(jsonValue, wantedType, verbose);

            // On a mismatch only value-type members log a warning, so a List<object> left
            // unconverted for a List<int> member is not assigned and not reported.
            if(jsonValue.GetType() == wantedType)
            {
              if(field != null)
              {
                field.SetValue(obj, jsonValue);
              }
              else
              {
                // The property is fetched again from its declaring type, asking for non-public
                // members too, before its setter is called.
                property.DeclaringType.GetProperty(property.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(obj, jsonValue, null);
              }
            }
            else if (verbose && wantedType.IsValueType)
            {
              UnityEngine.Debug.LogWarningFormat("Invalid type for {0}: {1} expected but got {2}\nValue: {3}", jsonName, wantedType, jsonValue.GetType(), jsonValue);
            }
          }
      }
    }
  }
}
