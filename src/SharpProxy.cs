/*
 * Exposes reflection helpers to COM clients. Interfaces with fixed GUIDs define the contract, and
 * matching ComVisible classes implement it. A caller obtains FieldInfo, PropertyInfo, MethodInfo
 * or Type objects, passes them in with a target object, and gets back values in shapes COM can
 * handle: non-generic IList and IDictionary views, enum values built from ints, decimals built
 * from doubles, and a by-ref argument read back after a call. Assemblies can be loaded from a path
 * or found among those already loaded. Only Structor keeps state between calls: a type and a value
 * captured when a method returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SharpProxy
{
    #region Interfaces
    [ComVisible(true)]
    [Guid("C862DC82-646B-472D-BAF0-804D9F02C1C4")]
    public interface IMemberProxy
    {
        void SetDecimalFieldValue(FieldInfo field, object obj, double value);

        void SetDecimalPropertyValue(PropertyInfo property, object obj, double value);

        /// <summary>
        /// outIndex picks which element of parameters comes back in outParam. For example, calling
        /// a method (string, out int) with parameters {"x", null} and outIndex 1 returns the int
        /// the method wrote.
        /// </summary>
        object InvokeMethod(MethodInfo method, object obj, object[] parameters, int outIndex, out object outParam);
    }
    [ComVisible(true)]
    [Guid("4871C7E5-836C-40AF-A413-23BD1C270099")]
    public interface IListProxy
    {
        IList GetPropertyAsList(PropertyInfo property, object obj);

        IList GetFieldAsList(FieldInfo field, object obj);

        IList GetMethodReturnList(MethodInfo method, object obj, object[] parameters);
        
        IList ObjectAsList(object obj);

        IList NewList(Type typ);
    }

    [ComVisible(true)]
    [Guid("643BC741-BAA2-4395-BEB5-1C8A73A6AF2D")]
    public interface IAppProxy
    {
        _Assembly LoadAssembly(string AssemblyFile);

        _Assembly FindAssembly(string name);
    }

    [ComVisible(true)]
    [Guid("0FFBC893-579F-4BDE-98A0-C0E3A98C3694")]
    public interface IStructProxy
    {
        IStructor InvokeStructReturnMethod(MethodInfo method, object obj, object[] parameters);
    }

    [ComVisible(true)]
    [Guid("67473AB8-251A-496E-9002-E1189D5D7B50")]
    public interface IStructor
    {

        string GetField(string name);

    }

    [ComVisible(true)]
    [Guid("687BDCC8-1FC0-4835-9C60-C97D7B0E168A")]
    public interface ISpecialMethodProxy
    {
        IDictionary FpManager_CanSvrRedFp(MethodInfo mthd, object fpManager, string bluefpdm, string bluefphm);
    }
    [ComVisible(true)]
    [Guid("84000FBA-BAB4-4978-B74D-D16E520BD7BD")]
    public interface IDictionaryProxy
    {
        IDictionary GetPropertyAsDictionary(PropertyInfo property, object obj);

        IDictionary GetFieldAsDictionary(FieldInfo field, object obj);

        IDictionary NewDictionary(Type typKey, Type typValue);

        IDictionary GetDictionary(object obj);

        object GetEnumKeyValue(IDictionary dictionary, Type typKey, int key);
    }

    [ComVisible(true)]
    [Guid("1CDD82AF-E37C-4482-A02F-D27BB7DE11DE")]
    public interface IEnumProxy
    {
        object intToObject(Type typ, int value);
    }
    #endregion
    #region Implementations
    [ComVisible(true)]
    public class MemberProxy : IMemberProxy
    {
        public void SetDecimalFieldValue(FieldInfo field, object obj, double value)
        {
            // The cast to decimal is needed because reflection does not convert a boxed double
            // when it assigns to a decimal field; the property setter below relies on the same
            // cast.
            field.SetValue(obj, (decimal)value);
        }

        public void SetDecimalPropertyValue(PropertyInfo property, object obj, double value)
        {
            property.SetValue(obj, (decimal)value, null);
        }

        public object InvokeMethod(MethodInfo method, object obj, object[] parameters, int outIndex, out object outParam)
        {
            object result = method.Invoke(obj, parameters);
            // This read must come after Invoke, because Invoke writes out and ref results back
            // into the parameters array. An outIndex outside the array throws here, after the
            // method has already run.
            outParam = parameters[outIndex];

            return result;
        }

    }

    [ComVisible(true)]
    public class ListProxy : IListProxy
    {
        public IList GetPropertyAsList(PropertyInfo property, object obj)
        {
            // A null value passes through as null. A value that does not implement IList throws
            // InvalidCastException. The field and method variants behave the same way.
            return (IList)property.GetValue(obj, null);
        }

        public IList GetFieldAsList(FieldInfo field, object obj)
        {
            return (IList)field.GetValue(obj);
        }

        public IList GetMethodReturnList(MethodInfo method, object obj, object[] parameters)
        {
            return (IList)method.Invoke(obj, parameters);
        }

        public IList ObjectAsList(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            // A non-null object that is not an IList throws InvalidCastException instead of
            // returning null.
            return (IList)obj;
        }

        public IList NewList(Type typ)
        {
            // For example, typ = string builds an empty List<string>. Its non-generic IList view
            // still rejects items that are not strings.
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typ));
        }

    }

    [ComVisible(true)]
    public class AppProxy : IAppProxy
    {
        public _Assembly LoadAssembly(string AssemblyFile)
        {
            // Assembly.LoadFile requires an absolute path.
            return Assembly.LoadFile(AssemblyFile);
        }

        public _Assembly FindAssembly(string name)
        {
            // The match is a substring test on the full name, which includes version, culture and
            // key token. The first assembly in load order wins, so a short name can match an
            // unintended assembly. Null means no match.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.FullName.Contains(name))
                {
                    return a;
                }
            }

            return null;
        }
    }

    [ComVisible(true)]
    public class SpecialMethodProxy : ISpecialMethodProxy
    {
        public IDictionary FpManager_CanSvrRedFp(MethodInfo mthd, object fpManager, string bluefpdm, string bluefphm)
        {
            Dictionary<string, string> CheckCodes = new Dictionary<string, string>();
            // The method must accept two strings and a Dictionary<string, string>, and it must
            // return bool. The cast throws if it returns anything else.
            if ((bool)mthd.Invoke(fpManager, new object[] { bluefpdm, bluefphm, CheckCodes }))
            {
                // The dictionary is returned only on true, carrying whatever the method added to
                // it; on false the caller gets null.
                return CheckCodes;
            }
            else
            {
                return null;
            }
        }

    }

    [ComVisible(true)]
    public class DictionaryProxy : IDictionaryProxy
    {
        public IDictionary GetPropertyAsDictionary(PropertyInfo property, object obj)
        {
            return (IDictionary)property.GetValue(obj, null);
        }

        public IDictionary GetFieldAsDictionary(FieldInfo field, object obj)
        {
            return (IDictionary)field.GetValue(obj);
        }

        public IDictionary NewDictionary(Type typKey, Type typValue)
        {
            return (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typKey, typValue));
        }

        public IDictionary GetDictionary(object obj)
        {
            return (IDictionary)obj;
        }

        public object GetEnumKeyValue(IDictionary dictionary, Type typKey, int key)
        {
            // The int is boxed as the enum type first, because a Dictionary keyed by an enum does
            // not match a plain boxed int. A missing key gives null.
            return dictionary[Enum.ToObject(typKey, key)];
        }
    }

    [ComVisible(true)]
    public class EnumProxy : IEnumProxy
    {

        public object intToObject(Type typ, int value)
        {
            // No check is made that value is a defined member of the enum. typ must be an enum
            // type, or Enum.ToObject throws.
            return Enum.ToObject(typ, value);
        }
    }

    [ComVisible(true)]
    public class Structor : IStructor
    {
        private Type type_Structor;
        private object obj_structor;


        /// <summary>
        /// Nothing checks that structor is an instance of typ. A mismatch surfaces only when
        /// GetField reads a field.
        /// </summary>
        public Structor(Type typ, object structor)
        {
            type_Structor = typ;
            obj_structor = structor;
        }

        public string GetField(string name)
        {
            // Only public fields are found. An unknown name gives a null FieldInfo, and a null
            // field value also throws at ToString.
            return  type_Structor.GetField(name).GetValue(obj_structor).ToString();           
        }
    }

    [ComVisible(true)]
    public class StructProxy : IStructProxy
    {
        public IStructor InvokeStructReturnMethod(MethodInfo method, object obj, object[] parameters)
        {
            // Fields are looked up on the declared return type, not the runtime type. A struct
            // result is boxed by Invoke, so the Structor holds its own copy.
            return new Structor(method.ReturnType,  method.Invoke(obj, parameters));
        }
    }

    #endregion
}
