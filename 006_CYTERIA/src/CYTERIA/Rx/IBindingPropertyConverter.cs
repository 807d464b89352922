/*
 * Keeps a static registry from a key to a converter type, and a base class for converters that
 * read and write a target member. The key joins the source type's full name, the converted type's
 * full name and an optional name, so Register and Get must build it the same way.
 * BindingPropConverter works on an expression such as () => view.Text: setting Predicate compiles
 * it together with a getter for the owning object, then Value reads through fromConverted and
 * writes through toConverted. Predicate must be set before Value is used.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CYTERIA.Rx
{
    /// <summary>
    /// A converter between a bindable property and the property it is bound to.
    /// </summary>
    public interface IBindingPropertyConverter
    {
    }

    public static class BindingConverters
    {
        /// <summary>
        /// Keys look like "System.Int32_System.String_" when the name is empty; registering the
        /// same key again replaces the earlier type.
        /// </summary>
        private static Dictionary<string, Type> _dictionary = new Dictionary<string, Type>();

        public static void Register<TPropConverter, TProp, TConvertedProp>(string name = "") where TPropConverter : BindingPropConverter<TProp, TConvertedProp>
        {
            Register<TPropConverter>(typeof(TProp).FullName, typeof(TConvertedProp).FullName, name);
        }

        internal static void Register<TPropConverter>(string propFullName, string convertedPropFullName, string name = "") where TPropConverter:IBindingPropertyConverter
        {
            // A null name is turned into the empty string here and in Get, so null and "" pick the
            // same converter.
            name = name ?? "";
            var key = String.Format("{0}_{1}_{2}", propFullName, convertedPropFullName, name );
            _dictionary[key] = typeof(TPropConverter);
        }

        public static void Register<TPropConverter>(string name = "") where TPropConverter : IBindingPropertyConverter
        {

            // The type arguments come from the direct base type, so a converter deriving from
            // BindingPropConverter through a non-generic intermediate class has none and reaches
            // the exception below.
            var baseType = typeof(TPropConverter).BaseType;
            var convHead = baseType.GenericTypeArguments;
            if (convHead.Length == 2)
            {
                Register<TPropConverter>(convHead[0].FullName, convHead[1].FullName, name);
            }
            else
            {
                throw new Exception("Impossibile effettuare il match del converter, utilizzare una registrazione estesa");
            }
        }

        public static IBindingPropertyConverter Get<TProp, TConvertedProp>()
        {
            return Get<TProp, TConvertedProp>("");
        }

        /// <summary>
        /// Each call returns the result of InvokeDefaultConstructor on the registered type, cast to
        /// the interface; a missing key throws instead of returning null.
        /// </summary>
        public static IBindingPropertyConverter Get<TProp, TConvertedProp>(string name)
        {
            name = name ?? "";
            var key = String.Format("{0}_{1}_{2}", typeof(TProp).FullName, typeof(TConvertedProp).FullName, name );
            if (!_dictionary.ContainsKey(key))
            {
                throw new Exception(string.Format("no converter found for property of type {0} to property of type {1} named: '{2}'", typeof(TProp).Name, typeof(TConvertedProp).Name, name));
            }
            return (IBindingPropertyConverter)_dictionary[key].InvokeDefaultConstructor();
        }
    }


    /// <summary>
    /// Subclasses supply both directions: fromConverted turns the target's value into TProp, and
    /// toConverted writes a TProp into the target through the given property.
    /// </summary>
    public abstract class BindingPropConverter<TProp,TPropConverted>:IBindingPropertyConverter
    {
        PropertyInfo propInfo;
        Func<object> getter;

        #region Members
        System.Linq.Expressions.Expression<Func<TPropConverted>> _predicate;
        protected abstract TProp fromConverted(TPropConverted convertedValue);
        protected abstract void toConverted(object target, PropertyInfo propInfo, TPropConverted targetPropValue, TProp valueToConvert);
        Func<TPropConverted> _compiled;
        #endregion

        public TProp Value
        {
            get
            {
                return this.fromConverted(this._compiled());
            }
            // getter yields the object that owns the target member; toConverted receives that
            // owner, the member's PropertyInfo, its current value and the value to write.
            set
            {
                var target = getter();
                // With no owner, the member's own current value is passed both as the target and
                // as the current value, and only when it is a TPropConverted.
                if (target == null)
                {
                    target = this._compiled();
                    if (target is TPropConverted)
                    {
                        toConverted(target, propInfo, (TPropConverted)target, value);
                    }
                }
                else
                {
                    var convertedPropValue = this._compiled();
                    toConverted(target, propInfo, convertedPropValue, value);
                }
            }
        }

        public System.Linq.Expressions.Expression<Func<TPropConverted>> Predicate
        {
            get
            {
                return this._predicate;
            }
            set
            {
                this._predicate = value;
                this._compiled = _predicate.Compile();

                // The expression body must be a member access; its instance part becomes the owner
                // getter and its member the PropertyInfo used by CurrentProp.
                var objectMember = (this._predicate.Body as System.Linq.Expressions.MemberExpression);
                this.getter = System.Linq.Expressions.Expression.Lambda<Func<object>>(objectMember.Expression).Compile();
                this.propInfo = objectMember.Member as PropertyInfo;
            }
        }

        /// <summary>
        /// Reads the target member by reflection on the current owner, for use by subclasses.
        /// </summary>
        protected TPropConverted CurrentProp
        {
            get
            {
                return (TPropConverted)this.propInfo.GetValue(getter());
            }
        }
    }
}
