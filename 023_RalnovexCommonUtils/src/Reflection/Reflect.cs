namespace Ralnovex.Common.Utils.Reflection
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Useful methods for reflecting on .NET metadata.
    /// </summary>
    public static class Reflect
    {
        #region GetName

        /// <summary>
        /// Gets the name of the type orTMember represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <typeparam name="TResult">The return type of <paramref name="expression"/>.</typeparam>
        /// <param name="expression">The expression for which to retrieve the name.</param>
        /// <returns>The name of the type or type member.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="expression"/> is null.</exception>
        public static string GetName<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetNameCore(expression);
        }

        /// <summary>
        /// Gets the name of the type or type member represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <param name="expression">The expression to retrieve the name.</param>
        /// <returns>The name of the type or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        public static string GetName<T>(Expression<Func<T, object>> expression)
        {
            return GetNameCore(expression);
        }

        /// <summary>
        /// Gets the name of the type or type member represented by the expression.
        /// </summary>
        /// <typeparam name="TResult">The return type of <paramref name="expression"/>.</typeparam>
        /// <param name="expression">The expression to retrieve the name.</param>
        /// <returns>The name of the type or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        public static string GetName<TResult>(Expression<Func<TResult>> expression)
        {
            return GetNameCore(expression);
        }

        /// <summary>
        /// Gets the name of the type or type member represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <param name="expression">The expression to retrieve the name.</param>
        /// <returns>The name of the type or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        public static string GetName<T>(Expression<Action<T>> expression)
        {
            return GetNameCore(expression);
        }

        /// <summary>
        /// Gets the name of the type or type member represented by the expression.
        /// </summary>
        /// <param name="expression">The expression to retrieve the name.</param>
        /// <returns>The name of the type or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        public static string GetName(Expression<Action> expression)
        {
            return GetNameCore(expression);
        }

        /// <summary>
        /// Gets the name of the type or TMember represented by the expression.
        /// </summary>
        /// <param name="expression">The expression for which to retrieve the name.</param>
        /// <returns>The name of the type or type member.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="expression"/> is null.</exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not one of the following types:
        /// <see cref="MethodCallExpression"/>, <see cref="MemberExpression"/> or <see cref="UnaryExpression"/>.
        /// </exception>
        private static string GetNameCore(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Only the member's simple name is returned, so members with the same name on
            // different types cannot be told apart.
            return GetMemberCore(expression.Body).Name;
        }

        /// <summary>
        /// Gets the method or property represented by the expression.
        /// </summary>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// if <paramref name="expression"/> is not one of the following types:
        /// <see cref="MethodCallExpression"/>, <see cref="MemberExpression"/> or <see cref="UnaryExpression"/>.
        /// </exception>
        private static MemberInfo GetMemberCore(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            ExpressionType type = expression.NodeType;
            // Convert nodes are unwrapped because a lambda typed to return object boxes value-type
            // members, wrapping x => x.Count as Convert(x.Count).
            switch (type)
            {
                case ExpressionType.Call:
                    var callExpression = (MethodCallExpression)expression;

                    // For a call, the method being invoked is returned even if its arguments
                    // contain other members, so x => x.A.B() names B.
                    return callExpression.Method;
                case ExpressionType.MemberAccess:
                    var memberExpression = (MemberExpression)expression;

                    // Fields and properties both pass here; only the outermost member is taken, so
                    // x => x.A.B names B.
                    return memberExpression.Member;
                case ExpressionType.Convert:
                    var unaryExpression = (UnaryExpression)expression;
                    return GetMemberCore(unaryExpression.Operand);
                default:
                    // Anything else, such as a constant, a new expression or a binary operation,
                    // is rejected.
                    throw new ArgumentException("Unsupported expression type.", "expression");
            }
        }

        #endregion GetName

        #region GetMethod

        /// <summary>
        /// Gets the method represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <typeparam name="TResult">The return type of <paramref name="expression"/>.</typeparam>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        public static MethodInfo GetMethod<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetMethodCore(expression);
        }

        /// <summary>
        /// Gets the method represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        public static MethodInfo GetMethod<T>(Expression<Func<T, object>> expression)
        {
            return GetMethodCore(expression);
        }

        /// <summary>
        /// Gets the method represented by the expression.
        /// </summary>
        /// <typeparam name="TResult">The return type of <paramref name="expression"/>.</typeparam>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        public static MethodInfo GetMethod<TResult>(Expression<Func<TResult>> expression)
        {
            return GetMethodCore(expression);
        }

        /// <summary>
        /// Gets the method represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        public static MethodInfo GetMethod<T>(Expression<Action<T>> expression)
        {
            return GetMethodCore(expression);
        }

        /// <summary>
        /// Gets the method represented by the expression.
        /// </summary>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        public static MethodInfo GetMethod(Expression<Action> expression)
        {
            return GetMethodCore(expression);
        }

        /// <summary>
        /// Gets the method represented by the expression.
        /// </summary>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not one of the following types: <see cref="MethodCallExpression"/>,
        /// <see cref="MemberExpression"/> or <see cref="UnaryExpression"/>.
        /// </exception>
        private static MethodInfo GetMethodCore(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            return GetMethodCore(expression.Body);
        }

        /// <summary>
        /// Gets the method or property represented by the expression.
        /// </summary>
        /// <param name="expression">The expression for which to retrieve the method or property.</param>
        /// <returns>the method or property represented by the expression.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="expression"/> is null.</exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not one of the following types:
        /// <see cref="MethodCallExpression"/>, <see cref="MemberExpression"/> or <see cref="UnaryExpression"/>.
        /// </exception>
        private static MethodInfo GetMethodCore(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            ExpressionType type = expression.NodeType;
            switch (type)
            {
                case ExpressionType.Call:
                    var callExpression = (MethodCallExpression)expression;

                    return callExpression.Method;
                case ExpressionType.MemberAccess:
                    var memberExpression = (MemberExpression)expression;

                    // Unlike GetMemberCore, a field access is rejected here because a field has no
                    // accessor method to return.
                    if (memberExpression.Member.MemberType != MemberTypes.Property)
                    {
                        throw new ArgumentException("Not a property member access expression.", "expression");
                    }

                    var property = (PropertyInfo)memberExpression.Member;
                    // Passing true returns the getter even when it is non-public. A set-only
                    // property has no getter, so null is returned rather than an exception.
                    return property.GetGetMethod(true);
                case ExpressionType.Convert:
                    var unaryExpression = (UnaryExpression)expression;
                    return GetMethodCore(unaryExpression.Operand);
                default:
                    throw new ArgumentException("Unsupported expression type.", "expression");
            }
        }

        #endregion GetMethod

        #region GetProperty

        /// <summary>
        /// Gets the property represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <typeparam name="TResult">The return type of <paramref name="expression"/>.</typeparam>
        /// <param name="expression">The expression to retrieve the property.</param>
        /// <returns>The property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not a <see cref="MemberExpression"/> that represents a property.
        /// </exception>
        public static PropertyInfo GetProperty<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetPropertyCore(expression);
        }

        /// <summary>
        /// Gets the property represented by the expression.
        /// </summary>
        /// <typeparam name="T">The type containing the method or property.</typeparam>
        /// <param name="expression">The expression to retrieve the property.</param>
        /// <returns>The property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not a <see cref="MemberExpression"/> that represents a property.
        /// </exception>
        public static PropertyInfo GetProperty<T>(Expression<Func<T, object>> expression)
        {
            return GetPropertyCore(expression);
        }

        /// <summary>
        /// Gets the property represented by the expression.
        /// </summary>
        /// <typeparam name="TResult">The return type of <paramref name="expression"/>.</typeparam>
        /// <param name="expression">The expression to retrieve the property.</param>
        /// <returns>The property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not a <see cref="MemberExpression"/> that represents a property.
        /// </exception>
        public static PropertyInfo GetProperty<TResult>(Expression<Func<TResult>> expression)
        {
            return GetPropertyCore(expression);
        }

        /// <summary>
        /// Gets the property represented by the expression.
        /// </summary>
        /// <param name="expression">The expression to retrieve the property.</param>
        /// <returns>The property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not a <see cref="MemberExpression"/> that represents a property.
        /// </exception>
        private static PropertyInfo GetPropertyCore(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            return GetPropertyCore(expression.Body);
        }

        /// <summary>
        /// Gets the property represented by the expression.
        /// </summary>
        /// <param name="expression">The expression to retrieve the method info.</param>
        /// <returns>The method or property.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="expression"/> is not a <see cref="MemberExpression"/> that represents a property.
        /// </exception>
        private static PropertyInfo GetPropertyCore(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Boxing to object wraps the member access in a Convert node, which has to be removed
            // first or the check below would reject it.
            if (expression.NodeType == ExpressionType.Convert)
            {
                var unaryExpression = (UnaryExpression)expression;
                return GetPropertyCore(unaryExpression.Operand);
            }

            if (expression.NodeType != ExpressionType.MemberAccess)
            {
                throw new ArgumentException("Unsupported expression type.", "expression");
            }

            var memberExpression = (MemberExpression)expression;

            if (memberExpression.Member.MemberType != MemberTypes.Property)
            {
                throw new ArgumentException("Not a property member access expression.", "expression");
            }

            // Only the outermost property is returned, so x => x.A.B yields B, not A.
            return (PropertyInfo)memberExpression.Member;
        }

        #endregion GetProperty

        #region GetGenericMethodDefinition overloads

        /// <summary>
        /// The delegate must target a generic method instance; GetGenericMethodDefinition throws
        /// InvalidOperationException for a non-generic method. This strips the type arguments from
        /// a group like Foo&lt;int&gt; so the definition can be closed over other types.
        /// </summary>
        public static MethodInfo GetGenericMethodDefinition<TReturn>(Func<TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, TReturn>(Func<T1, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, TReturn>(Func<T1, T2, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, TReturn>(Func<T1, T2, T3, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, TReturn>(Func<T1, T2, T3, T4, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, TReturn>(Func<T1, T2, T3, T4, T5, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, T6, TReturn>(Func<T1, T2, T3, T4, T5, T6, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }


        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, T6, T7, TReturn>(Func<T1, T2, T3, T4, T5, T6, T7, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, T6, T7, T8, TReturn>(Func<T1, T2, T3, T4, T5, T6, T7, T8, TReturn> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }


        /// <summary>
        /// With a non-generic Action the method cannot itself carry type arguments from this
        /// signature, but a generic method instance passed explicitly still works.
        /// </summary>
        public static MethodInfo GetGenericMethodDefinition(Action methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }


        public static MethodInfo GetGenericMethodDefinition<T1>(Action<T1> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2>(Action<T1, T2> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3>(Action<T1, T2, T3> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4>(Action<T1, T2, T3, T4> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }


        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        public static MethodInfo GetGenericMethodDefinition<T1, T2, T3, T4, T5, T6, T7, T8>(Action<T1, T2, T3, T4, T5, T6, T7, T8> methodGroup)
        {
            if (methodGroup == null)
            {
                throw new ArgumentNullException(nameof(methodGroup));
            }

            return methodGroup.Method.GetGenericMethodDefinition();
        }

        #endregion GetGenericMethodDefinition overloads
    }
}
