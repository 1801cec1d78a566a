using System;

namespace Renvarel.Emit
{
    /// <summary>
    /// Attribute used for emitting enumeration values from a class designated as static.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class GenerateEnumAttribute : Attribute
    {
        /// <summary>
        /// The method name defined by the class containing the enumeration emit information.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Type containing the desired enumeration names and values.
        /// </summary>
        public Type DefiningType { get; set; }

        /// <summary>
        /// Name of the property to enumerate over in the defining type to create enumeration names.
        /// </summary>
        public string NameProperty { get; set; }

        /// <summary>
        /// Name of the property to enumerate over in the defining type to create enumeration values.
        /// </summary>
        public string ValueProperty { get; set; }

        /// <summary>
        /// Attribute used for emitting enumeration values from a class designated as static.  The class this attribute will be placed on will
        /// require a method of similar definition to the following example.
        /// <code>
        /// public static IEnumerable&lt;string, string&gt; MyMethodName { get; }
        /// </code>
        /// </summary>
        /// <param name="methodName">Name of the method defining an enumerable of strings added to the enumeration value.</param>
        public GenerateEnumAttribute(string methodName)
        {
            // With only this constructor, DefiningType, NameProperty and ValueProperty stay null.
            MethodName = methodName;
        }

        /// <summary>
        /// Attribute used for emitting enumeration values from a class designated as static.  This variant can be utilized when there is
        /// no desire to create an injection method to add values to the enumeration.  This will create enumeration values from the specified
        /// type and the given properties.  The types must be of IEnumerable&lt;T&gt; where T is the defining type.
        /// </summary>
        /// <param name="definingType">Type containing an IEnumerable of a defining type that contains desired properties.</param>
        /// <param name="nameProperty">The property on the contained type that will provide the enumeration names.</param>
        /// <param name="valueProperty">The property on the contained type that will provide the enumeration values.</param>
        public GenerateEnumAttribute(string methodName, Type definingType, string nameProperty, string valueProperty) :
            this(methodName)
        {
            // Items of DefiningType supply the enum members; NameProperty gives each member's name
            // and ValueProperty its value.
            DefiningType = definingType;
            NameProperty = nameProperty;
            ValueProperty = valueProperty;
        }
    }
}
