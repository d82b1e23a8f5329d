namespace Ralnovex.Common.Utils.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Contains methods used to map instances of one type to another.
    /// </summary>
    public static class Mapper
    {
        /// <summary>
        /// Creates a delegate which when invoked copies the properties of one instance of <typeparamref name="T"/> to another.
        /// </summary>
        /// <typeparam name="T">The type of which to copy the properties.</typeparam>
        /// <returns>A delegate which when invoked, copies the properties of one instance of <typeparamref name="T"/> to another.</returns>
        public static Action<T, T> CreateCopyPropertiesDelegate<T>()
            where T : class
        {
            return CreateCopyPropertiesDelegate<T>(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Creates a delegate which when invoked copies the properties of one instance of <typeparamref name="T"/> to another.
        /// </summary>
        /// <typeparam name="T">The type of which to copy the properties.</typeparam>
        /// <param name="bindingFlags">The binding flags to use when finding the properties to copy.</param>
        /// <returns>A delegate which when invoked, copies the properties of one instance of <typeparamref name="T"/> to another.</returns>
        public static Action<T, T> CreateCopyPropertiesDelegate<T>(BindingFlags bindingFlags)
            where T : class
        {
            // Compiling is costly, so callers should cache the delegate per type rather than build
            // it on every copy.
            return CreateCopyPropertiesLambda<T>(bindingFlags).Compile();
        }

        /// <summary>
        /// Creates an expression which when compiled and invoked copies the properties of one instance of <typeparamref name="T"/> to another.
        /// </summary>
        /// <typeparam name="T">The type of which to copy the properties.</typeparam>
        /// <returns>An expression which when compiled and invoked, copies the properties of one instance of <typeparamref name="T"/> to another.</returns>
        public static Expression<Action<T, T>> CreateCopyPropertiesLambda<T>()
            where T : class
        {
            return CreateCopyPropertiesLambda<T>(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Creates an expression which when compiled and invoked copies the properties of one instance of <typeparamref name="T"/> to another.
        /// </summary>
        /// <typeparam name="T">The type of which to copy the properties.</typeparam>
        /// <param name="bindingFlags">The binding flags to use when finding the properties to copy.</param>
        /// <returns>An expression which when compiled and invoked, copies the properties of one instance of <typeparamref name="T"/> to another.</returns>
        public static Expression<Action<T, T>> CreateCopyPropertiesLambda<T>(
            BindingFlags bindingFlags)
            where T : class
        {
            // Only properties that have both a getter and a setter reachable under these flags are
            // copied; read-only or write-only properties are skipped without error.
            PropertyInfo[] properties = typeof(T).GetProperties(bindingFlags);

            // X source
            ParameterExpression sourceExpression = Expression.Parameter(typeof(T));

            // Y target
            ParameterExpression targetExpression = Expression.Parameter(typeof(T));

            // whether or not to include non-public members
            bool nonPublic = bindingFlags.HasFlag(BindingFlags.NonPublic);

            // Sized to the property count as an upper bound, since some properties may be filtered
            // out below.
            List<MethodCallExpression> assigns = new List<MethodCallExpression>(properties.Length);

            foreach (PropertyInfo property in properties)
            {
                // get the accessors based on whether or not to include non-public members
                MethodInfo setter = property.GetSetMethod(nonPublic);
                // Passing nonPublic lets a public property with a private setter or getter be
                // copied when NonPublic is in the flags; without it such properties are skipped.
                MethodInfo getter = property.GetGetMethod(nonPublic);

                if ((setter != null) && (getter != null) && (property.GetIndexParameters().Length == 0))
                {
                    MethodCallExpression getterExpression = Expression.Call(sourceExpression, getter);

                    // Each statement reads the value from the source and passes it straight to the
                    // target's setter, so reference-typed values end up shared between both
                    // instances rather than duplicated.
                    MethodCallExpression setterExpression = Expression.Call(targetExpression, setter, getterExpression);

                    assigns.Add(setterExpression);
                }
            }

            // The block runs the setters in the order reflection returned the properties. If
            // assigns is empty, the expression factory rejects an empty block, so a type with no
            // copyable properties fails here instead of yielding a no-op.
            Expression<Action<T, T>> lambda = Expression.Lambda<Action<T, T>>(
                Expression.Block(assigns),
                sourceExpression,
                targetExpression);

            return lambda;
        }
    }
}
