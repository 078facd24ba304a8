using System.Collections.Generic;

namespace M10Framework.Constants
{
    /// <summary>
    /// Lists known M10 container types and provides a way of translating those to human-readable names and vice versa.
    /// </summary>
    static class ContainerTypes
    {
        /// <summary>
        /// Contains translation mapping from type to name.
        /// </summary>
        static private readonly Dictionary<int, string> TypeToNameDictionary;

        /// <summary>
        /// Init static class.
        /// </summary>
        static ContainerTypes()
        {
            TypeToNameDictionary = new Dictionary<int, string>();

            // Registration reads the dictionary, so it must be created first.
            InitializeDictionaries();
        }

        /// <summary>
        /// Register all known types in the apropriate dictionaries.
        /// </summary>
        static private void InitializeDictionaries()
        {
            RegisterNewTypeName(0x7C8558DC, "FxFont");

            RegisterNewTypeName(0x3A31AD76, "FxTexture");

            RegisterNewTypeName(0x7C8D30E7, "FxContainer");

            RegisterNewTypeName(0x19930C9C, "FxTimeLine");

            RegisterNewTypeName(0x7C89D520, "FxHitbox");

            RegisterNewTypeName(0x51A63A9C, "FxDynamicImage");

            RegisterNewTypeName(0x51463A9C, "FxDynamicImage2");

            RegisterNewTypeName(0x7B5C4076, "FxPatch9Image");

            RegisterNewTypeName(0x7C8CDCEA, "FxTextLabel");
        }

        /// <summary>
        /// Register a new container type name.
        /// </summary>
        static private void RegisterNewTypeName(int type, string name)
        {
            // A duplicate is logged and skipped, so the first registration wins and Add never
            // throws during static initialisation.
            if (TypeToNameDictionary.ContainsKey(type))
            {
                LogFramework.Logger.LogFatalError("Dublicate container type: " + type);
                return;
            }

            TypeToNameDictionary.Add(type, name);
        }

        /// <summary>
        /// Translates a container type into a human-readable name.
        /// </summary>
        public static string TranslateTypeToName(int type)
        {
            // Unknown types give null rather than a hex fallback, so callers must handle null.
            if (TypeToNameDictionary.ContainsKey(type) == false)
                return null;

            return TypeToNameDictionary[type];
        }
    }
}
