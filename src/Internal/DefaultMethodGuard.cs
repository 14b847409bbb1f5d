using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     Reflection checks for user methods that a client would never call.
    /// </summary>
    internal static class DefaultMethodGuard
    {
        // What a message names the client being built.
        internal const string Producer = "producer";
        internal const string Consumer = "consumer";

        /// <summary>
        ///     The public instance methods of the instance's type, declared
        ///     there or inherited.
        /// </summary>
        private const BindingFlags PublicInstance
            = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        ///     The user overrode a method that nothing would ever call.
        /// </summary>
        internal static IllegalArgumentException NeverCalled(
            object instance, string method, string contract, string client)
        {
            // The message names the type through TypeText, so for a Ns.Handler<int> it begins
            // "Ns.Handler<int> declares".
            return new IllegalArgumentException(
                TypeText(instance.GetType()) + " declares " + method +
                " but does not implement " + contract + ", so the " + client +
                " would never call it.");
        }

        /// <summary>
        ///     Whether the instance declares &lt;paramref name="name" /> with
        ///     exactly the given parameter types, whatever it returns.
        /// </summary>
        internal static bool Declares(
            object instance, string name, params Type[] parameters)
            => Finds(instance, null, name, parameters);

        /// <summary>
        ///     Whether the instance declares &lt;paramref name="name" /> with the
        ///     given return and parameter types.
        /// </summary>
        internal static bool DeclaresReturning(
            object instance, Type returnType, string name, params Type[] parameters)
            => Finds(instance, returnType, name, parameters);

        [UnconditionalSuppressMessage(
            "ReflectionAnalysis", "IL2075",
            Justification = "A best-effort check: a method the trimmer removed is one nothing could call.")]
        private static bool Finds(
            object instance, Type returnType, string name, Type[] parameters)
        {
            // Only public instance methods count, inherited ones included, so a public override
            // and a public base declaration both match. Static and non-public methods never match.
            foreach (MethodInfo method in instance.GetType().GetMethods(PublicInstance))
            {
                // A generic method definition's parameters are open type parameters, which never
                // equal the concrete types passed in.
                if (method.Name != name || method.IsGenericMethodDefinition)
                {
                    continue;
                }
                // A null returnType accepts any return type.
                if (returnType != null && method.ReturnType != returnType)
                {
                    continue;
                }
                // The first method whose parameters match exactly wins. A ref or out parameter's
                // type is the by-ref type, so it never matches the plain type.
                if (SameTypes(method.GetParameters(), parameters))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     A type as it is written: short keywords instead of the
        ///     reflection names, <c>T?</c> for a nullable value type, and the
        ///     arguments of a generic type bracketed rather than backticked.
        /// </summary>
        internal static string TypeText(Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                // Checked first, because otherwise int? falls to the generic path and prints as
                // System.Nullable<int>.
                return TypeText(underlying) + "?";
            }
            if (type.IsArray)
            {
                // Each extra dimension adds one comma: int[,] has rank 2 and gets one comma.
                // int[][] recurses through its element type.
                return TypeText(type.GetElementType()) + "[" +
                    new string(',', type.GetArrayRank() - 1) + "]";
            }

            // An enum's keyword would be its underlying type.
            string keyword = type.IsEnum ? null : Keyword(type);
            if (keyword != null)
            {
                return keyword;
            }

            // Nested and non-generic types are written as reflection prints them.
            string name = string.IsNullOrEmpty(type.Namespace)
                ? type.Name
                : type.Namespace + "." + type.Name;
            int backtick = name.IndexOf('`');
            if (!type.IsGenericType || type.IsNested || backtick < 0)
            {
                // A nested generic stays as reflection prints it, for example
                // Ns.Outer+Inner`1[System.Int32].
                return type.ToString();
            }
            // Each argument is written recursively, so Dictionary<string, int?> becomes
            // System.Collections.Generic.Dictionary<string, int?>.
            return name.Substring(0, backtick) +
                "<" + string.Join(", ", Array.ConvertAll(
                    type.GetGenericArguments(), TypeText)) + ">";
        }

        /// <summary>
        ///     Exactly the given types, in order.
        /// </summary>
        private static bool SameTypes(ParameterInfo[] actual, Type[] expected)
        {
            // An empty expected list matches only a parameterless method.
            if (actual.Length != expected.Length)
            {
                return false;
            }
            for (int i = 0; i < actual.Length; i++)
            {
                if (actual[i].ParameterType != expected[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///     The C# keyword for a primitive or for object; the remaining
        ///     framework types have no keyword and are written in full.
        /// </summary>
        private static string Keyword(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "bool";
                case TypeCode.Byte: return "byte";
                case TypeCode.SByte: return "sbyte";
                case TypeCode.Int16: return "short";
                case TypeCode.UInt16: return "ushort";
                case TypeCode.Int32: return "int";
                case TypeCode.UInt32: return "uint";
                case TypeCode.Int64: return "long";
                case TypeCode.UInt64: return "ulong";
                case TypeCode.Single: return "float";
                case TypeCode.Double: return "double";
                case TypeCode.Decimal: return "decimal";
                case TypeCode.Char: return "char";
                case TypeCode.String: return "string";
                // Every other class shares TypeCode.Object, and DateTime and DBNull have codes
                // without keywords. So those return null and are written in full.
                default: return type == typeof(object) ? "object" : null;
            }
        }
    }
}
