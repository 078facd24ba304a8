/*
 * Chooses the editor settings object for a property. The PropertyInfo and PropertyDescriptor
 * overloads return an EditorSettings attribute found on the property and otherwise fall through to
 * the Type overload. That overload picks a settings subclass by property type: boolean, enum or
 * DateTime (each also through Nullable), then list types, and finally a plain EditorSettings
 * carrying the type. A null PropertyInfo or descriptor gives null, but a null Type gives a fresh
 * EditorSettings.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace DevComponents.WPF.Controls
{
    internal static class EditorSettingsFactory
    {
        public static EditorSettings GetSettings( PropertyInfo propertyInfo )
        {
            if ( propertyInfo == null )
            {
                return null;
            }

            // Inherited attributes are included, and when several match only the first one
            // returned is used.
            object[] editorSettingsAttributes = propertyInfo.GetCustomAttributes(
                typeof( EditorSettings ),
                true );

            if ( editorSettingsAttributes.Length > 0 )
            {
                return (EditorSettings)editorSettingsAttributes[0];
            }

            return GetSettings( propertyInfo.PropertyType );
        }

        public static EditorSettings GetSettings( PropertyDescriptor propertyDescriptor )
        {
            if ( propertyDescriptor == null )
            {
                return null;
            }

            EditorSettings settings = propertyDescriptor.GetAttribute<EditorSettings>();
            if ( settings != null )
            {
                return settings;
            }

            return GetSettings( propertyDescriptor.PropertyType );
        }

        public static EditorSettings GetSettings( Type propertyType )
        {
            if ( propertyType == null )
            {
                // A null type still gets a usable, untyped settings object rather than null.
                return new EditorSettings();
            }

            bool isNullable = propertyType.IsNullable();

            // The checks run in order and the first match wins, so bool and bool? map to
            // BooleanEditorSettings before the enum and DateTime tests.
            if ( propertyType == typeof( bool ) || ( isNullable && Nullable.GetUnderlyingType( propertyType ) == typeof( bool ) ) )
            {
                return new BooleanEditorSettings { PropertyType = propertyType };
            }
            if ( propertyType.IsEnum || ( isNullable && Nullable.GetUnderlyingType( propertyType ).IsEnum ) )
            {
                return new EnumEditorSettings { PropertyType = propertyType };
            }
            if ( propertyType == typeof( DateTime ) || ( isNullable && Nullable.GetUnderlyingType( propertyType ) == typeof( DateTime ) ) )
            {
                return new DateEditorSettings { PropertyType = propertyType };
            }
            if ( propertyType.IsList() )
            {
                Type collectionMemberType = propertyType.GetCollectionMemberType();
                // For example, List<int> or List<string> get PrimitiveCollectionEditorSettings
                // with no PropertyType set, while a list of a class type gets
                // CollectionEditorSettings.
                if ( ConsiderAsPrimitive( collectionMemberType ) )
                {
                    return new PrimitiveCollectionEditorSettings();
                }
                else
                {
                    return new CollectionEditorSettings { PropertyType = propertyType };
                }
            }

            return new EditorSettings { PropertyType = propertyType };
        }

        private static bool ConsiderAsPrimitive( Type type )
        {
            if ( type == null )
            {
                return false;
            }
            // String and decimal are treated as primitive here even though Type.IsPrimitive is
            // false for them.
            return type.IsPrimitive || type.Equals( typeof( string ) ) || type.Equals( typeof( decimal ) );
        }
    }
}
