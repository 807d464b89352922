/*
 * Binds a named bindable property of a context to an expression, either directly or through a
 * registered converter. Both methods take the property name from a lambda such as c => c.Title,
 * get the bindable with AsBindable passing default(TProp), and return the EventHandler that its
 * Bind returns.
 */
using CYTERIA.Rx;
using System;
using System.Linq.Expressions;

namespace System
{
    public static class BindablePropertyContextExtension
    {

        public static EventHandler Bind<TBindablePropContext, TProp>(this TBindablePropContext context,Expression<Func<TBindablePropContext, TProp>> bindingSource, Expression<Func<TProp>> bindingPredicate) where TBindablePropContext : BindablePropertyContext
        {
            var propertyName = GetPropertyName(bindingSource);
            if (String.IsNullOrEmpty(propertyName))
            {
                throw new Exception("non si è effettuato un bind su in valore valido. il bindingSource deve essere (context) => context.Property");
            }
            return context.AsBindable<TProp>(propertyName, default(TProp)).Bind(bindingPredicate);
        }

        public static string GetPropertyName<T,TReturn>(Expression<Func<T, TReturn >> expression)
        {
            try
            {
                // Only a plain member access passes the cast; a body like c => c.Count + 1 fails
                // it, and the caught exception becomes null, which the callers turn into their own
                // exception.
                var memberExpression = (MemberExpression) expression.Body;
                return memberExpression.Member.Name;
            }
            catch
            {
                return null;
            }
        }

        public static EventHandler BindConvert<TBindablePropContext, TProp,TPropConverted>(this TBindablePropContext context, Expression<Func<TBindablePropContext, TProp>> bindingSource,Expression<Func<TPropConverted>> bindingPredicate, string converterName = "") where TBindablePropContext : BindablePropertyContext
        {
            var propertyName = GetPropertyName(bindingSource);
            if (String.IsNullOrEmpty(propertyName))
            {
                throw new Exception("non si è effettuato un bind su in valore valido. il bindingSource deve essere (context) => context.Property");
            }

            // Get throws when no converter is registered for this pair and name; the as cast gives
            // null if the registered type does not derive from BindingPropConverter of these
            // types.
            var converter = (BindingConverters.Get<TProp,TPropConverted>(converterName) as BindingPropConverter<TProp,TPropConverted>);
            // Setting Predicate compiles the target expression, so it must come before the Bind
            // below, which reads converter.Value.
            converter.Predicate = bindingPredicate;
            // The bound expression reads converter.Value, so every value passes through the
            // converter's fromConverted.
            return context.AsBindable<TProp>(propertyName, default(TProp)).Bind(() => converter.Value);
        }
    }
}
