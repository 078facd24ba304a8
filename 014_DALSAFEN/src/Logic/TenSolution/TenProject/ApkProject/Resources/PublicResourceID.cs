/*
 * Holds one public resource entry: its type, type name, name, numeric ID and the resource object
 * it refers to. Every value is fixed by the constructor except LineNumber, which stays 0 until
 * SetLineNumber is called.
 */
using System;

namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources
{
    public class PublicResourceID
    {
        public PublicResourceID(ResourceType type, string typeName, string name, int id, ResourceObject resource)
        {
            Type = type;
            TypeName = typeName;
            Name = name;
            ID = id;
            Resource = resource;
        }

        public ResourceType Type { get; private set; }

        public string TypeName { get; private set; }

        public string Name { get; private set; }

        public int ID { get; private set; }

        public int LineNumber { get; private set; }

        public ResourceObject Resource { get; private set; }

        public override string ToString()
        {
            // The ID is printed in lowercase hex without padding, so ID 2130837504 gives
            // "0x7f020000".
            return string.Format("{0}: {1}, 0x{2:x}", Type, Name, ID);
        }

        public void SetLineNumber(int number)
        {
            LineNumber = number;
        }
    }
}
