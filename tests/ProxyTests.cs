/*
 * Exercises the SharpProxy proxies against Target by reflection. Each test takes a FieldInfo,
 * PropertyInfo or MethodInfo from Target, hands it with the target instance to a freshly built
 * proxy, and asserts on the value returned or on the state left in target. xUnit creates a new
 * ProxyTests, and so a new Target, for each test, so writes made in one test never reach another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace SharpProxy.Tests
{
    /// <summary>
    /// Green's underlying value is 1, the plain int that the enum tests pass in.
    /// </summary>
    public enum Color { Red, Green }

    public struct Point
    {
        public int X;
        public string Name;
    }

    // A small target type that the proxies drive, as a COM client would drive an object of its program.
    public class Target
    {
        public decimal Price;
        public decimal Amount { get; set; }
        /// <summary>
        /// Numbers is both a field and what NumberList returns, so Assert.Same can prove the list
        /// reads hand back this very instance rather than a copy.
        /// </summary>
        public List<int> Numbers = new List<int> { 1, 2 };
        public List<int> NumberList { get { return Numbers; } }
        /// <summary>
        /// Counts backs CountMap in the same way, for the dictionary reads.
        /// </summary>
        public Dictionary<string, int> Counts = new Dictionary<string, int> { { "a", 1 } };
        public Dictionary<string, int> CountMap { get { return Counts; } }

        public List<int> GetNumbers(int extra) { return new List<int> { extra }; }

        /// <summary>
        /// For value 3 this returns 4 and sets doubled to 6. The out parameter is at index 1.
        /// </summary>
        public int Double(int value, out int doubled) { doubled = value * 2; return value + 1; }

        /// <summary>
        /// The struct test reads both fields back as strings: X gives "3" and Name gives "p".
        /// </summary>
        public Point GetPoint(int x) { return new Point { X = x, Name = "p" }; }

        /// <summary>
        /// "code" is written before the result is decided, so the dictionary is filled even when
        /// this returns false. For "04" and "41" it holds "0441" and returns true.
        /// </summary>
        public bool CanSvrRedFp(string bluefpdm, string bluefphm, Dictionary<string, string> checkCodes)
        {
            checkCodes["code"] = bluefpdm + bluefphm;
            return bluefpdm != "";
        }
    }

    public class ProxyTests
    {
        private readonly Target target = new Target();

        [Fact]
        public void SetsDecimalFieldAndPropertyFromDouble()
        {
            IMemberProxy proxy = new MemberProxy();
            // 1.25 and 2.5 are exact in binary doubles, so they compare equal to the decimal
            // literals with no rounding.
            proxy.SetDecimalFieldValue(typeof(Target).GetField("Price"), target, 1.25);
            proxy.SetDecimalPropertyValue(typeof(Target).GetProperty("Amount"), target, 2.5);
            Assert.Equal(1.25m, target.Price);
            Assert.Equal(2.5m, target.Amount);
        }

        [Fact]
        public void InvokeMethodHandsBackTheOutArgument()
        {
            IMemberProxy proxy = new MemberProxy();
            object outParam;
            // The null at index 1 fills the out slot, and the 1 passed next names that index.
            // InvokeMethod returns the method's result and hands the out value back through
            // outParam.
            object result = proxy.InvokeMethod(typeof(Target).GetMethod("Double"), target, new object[] { 3, null }, 1, out outParam);
            Assert.Equal(4, result);
            Assert.Equal(6, outParam);
        }

        [Fact]
        public void ReadsListsFromPropertyFieldMethodAndObject()
        {
            IListProxy proxy = new ListProxy();
            Assert.Same(target.Numbers, proxy.GetPropertyAsList(typeof(Target).GetProperty("NumberList"), target));
            Assert.Same(target.Numbers, proxy.GetFieldAsList(typeof(Target).GetField("Numbers"), target));
            Assert.Equal(new[] { 7 }, proxy.GetMethodReturnList(typeof(Target).GetMethod("GetNumbers"), target, new object[] { 7 }));
            Assert.Same(target.Numbers, proxy.ObjectAsList(target.Numbers));
            // A null object gives a null list rather than an exception.
            Assert.Null(proxy.ObjectAsList(null));
        }

        [Fact]
        public void NewListIsAnEmptyTypedList()
        {
            IListProxy proxy = new ListProxy();
            IList list = proxy.NewList(typeof(int));
            Assert.IsType<List<int>>(list);
            Assert.Empty(list);
        }

        [Fact]
        public void ReadsDictionariesFromPropertyFieldAndObject()
        {
            IDictionaryProxy proxy = new DictionaryProxy();
            Assert.Same(target.Counts, proxy.GetPropertyAsDictionary(typeof(Target).GetProperty("CountMap"), target));
            Assert.Same(target.Counts, proxy.GetFieldAsDictionary(typeof(Target).GetField("Counts"), target));
            Assert.Same(target.Counts, proxy.GetDictionary(target.Counts));
        }

        [Fact]
        public void NewDictionaryIsAnEmptyTypedDictionary()
        {
            IDictionaryProxy proxy = new DictionaryProxy();
            IDictionary dictionary = proxy.NewDictionary(typeof(string), typeof(int));
            Assert.IsType<Dictionary<string, int>>(dictionary);
            Assert.Empty(dictionary);
        }

        [Fact]
        public void GetEnumKeyValueFindsTheEntryFromAPlainInt()
        {
            Dictionary<Color, string> dictionary = new Dictionary<Color, string> { { Color.Red, "red" }, { Color.Green, "green" } };
            IDictionaryProxy proxy = new DictionaryProxy();
            // The key 1 must be turned into Color.Green for the lookup, because a boxed int never
            // equals an enum key in this dictionary.
            Assert.Equal("green", proxy.GetEnumKeyValue(dictionary, typeof(Color), 1));
        }

        [Fact]
        public void IntToObjectGivesTheEnumValue()
        {
            IEnumProxy proxy = new EnumProxy();
            Assert.Equal(Color.Green, proxy.intToObject(typeof(Color), 1));
        }

        [Fact]
        public void LoadsAnAssemblyFromItsFile()
        {
            IAppProxy proxy = new AppProxy();
            // Loads SharpProxy's own file by its path and compares full names.
            _Assembly loaded = proxy.LoadAssembly(typeof(AppProxy).Assembly.Location);
            Assert.Equal(typeof(AppProxy).Assembly.FullName, loaded.FullName);
        }

        [Fact]
        public void FindsALoadedAssemblyByPartOfItsName()
        {
            IAppProxy proxy = new AppProxy();
            // The trailing comma matches only a simple name followed by the version part of
            // FullName. An unknown name gives null.
            Assert.StartsWith("SharpProxy,", proxy.FindAssembly("SharpProxy,").FullName);
            Assert.Null(proxy.FindAssembly("NoSuchAssembly,"));
        }

        [Fact]
        public void ReadsTheFieldsOfAReturnedStruct()
        {
            IStructProxy proxy = new StructProxy();
            IStructor point = proxy.InvokeStructReturnMethod(typeof(Target).GetMethod("GetPoint"), target, new object[] { 3 });
            Assert.Equal("3", point.GetField("X"));
            Assert.Equal("p", point.GetField("Name"));
        }

        [Fact]
        public void CanSvrRedFpGivesTheCheckCodesOnlyWhenTheMethodSaysTrue()
        {
            ISpecialMethodProxy proxy = new SpecialMethodProxy();
            MethodInfo canSvrRedFp = typeof(Target).GetMethod("CanSvrRedFp");
            Assert.Equal("0441", proxy.FpManager_CanSvrRedFp(canSvrRedFp, target, "04", "41")["code"]);
            // An empty code makes the method return false, and the proxy then gives null even
            // though "code" was written.
            Assert.Null(proxy.FpManager_CanSvrRedFp(canSvrRedFp, target, "", "41"));
        }
    }
}
