// Stand-in for UnityEngine.Assertions (Assert, AssertionException) (headless engine stand-in): a failed assertion throws.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string m_UserMessage;

        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }

        public override string Message
        {
            get { return m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage; }
        }
    }

    /// <summary>
    /// Unlike Unity, whose Assert methods are compiled only with UNITY_ASSERTIONS and only log when
    /// raiseExceptions is false, these checks always run and always throw.
    /// </summary>
    public static class Assert
    {
        static void Fail(string message, string userMessage) { throw new AssertionException(message, userMessage); }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }

        public static void IsNull(object value) { IsNull(value, null); }
        public static void IsNull(object value, string message) { if (!IsNullValue(value)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) { IsNotNull(value, null); }
        public static void IsNotNull(object value, string message) { if (IsNullValue(value)) Fail("Value was Null", message); }

        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected))
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(actual, expected))
                Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }

        // A destroyed UnityEngine.Object counts as null, through its == operator.
        static bool IsNullValue(object value)
        {
            Object o = value as Object;
            return o != null ? o == null : value == null;
        }
    }
}
