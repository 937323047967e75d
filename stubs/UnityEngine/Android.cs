// Stand-in for UnityEngine's Android Java bridge (Unity cannot run here): AndroidJavaClass and
// AndroidJavaObject as a plain device that never fails. Calls do nothing but are recorded on the object
// they were made on (Calls, stand-in only); Call<T> and GetStatic<T> answer a new AndroidJavaObject when
// one is asked for, otherwise default(T).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private readonly string m_class_name;

		// Stand-in only: the calls made on this object, as "method(arg, arg)".
		public readonly List<string> Calls = new List<string>();

		internal AndroidJavaObject(string class_name)
		{
			m_class_name = class_name;
		}

		public void Call(string methodName, params object[] args)
		{
			Record(methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			Record(methodName, args);
			return Answer<ReturnType>(m_class_name + "." + methodName);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			Record(fieldName, null);
			return Answer<FieldType>(m_class_name + "." + fieldName);
		}

		public override string ToString()
		{
			return m_class_name;
		}

		private void Record(string name, object[] args)
		{
			List<string> parts = new List<string>();
			if (null != args)
			{
				foreach (object arg in args)
				{
					parts.Add(Describe(arg));
				}
			}
			Calls.Add(name + "(" + string.Join(", ", parts) + ")");
		}

		private static string Describe(object arg)
		{
			if (null == arg)
			{
				return "null";
			}
			Array array = arg as Array;
			if (null != array)
			{
				List<string> items = new List<string>();
				foreach (object item in array)
				{
					items.Add(Describe(item));
				}
				return "[" + string.Join(", ", items) + "]";
			}
			return Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static T Answer<T>(string what)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(what);
			}
			if (typeof(T) == typeof(AndroidJavaClass))
			{
				return (T)(object)new AndroidJavaClass(what);
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
