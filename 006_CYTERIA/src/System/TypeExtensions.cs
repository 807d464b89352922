namespace System
{
    public static class TypeExtensions
    {
        /// <summary>
        /// A new instance made with the type's parameterless constructor.
        /// </summary>
        public static object InvokeDefaultConstructor(this Type type)
        {
            return Activator.CreateInstance(type);
        }
    }
}
