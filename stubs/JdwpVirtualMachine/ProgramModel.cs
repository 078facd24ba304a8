// Stand-in for the program inside an Android app's virtual machine: the classes, threads, objects and
// the code locations each thread passes, as the caller of VirtualMachine describes them.
using System.Collections.Generic;

namespace JdwpVirtualMachine
{
    /// <summary>
    /// What the virtual machine holds and runs. Class objects share their class's ID, as on Android.
    /// </summary>
    public class ProgramModel
    {
        public long ThreadGroupID = 1;
        public List<VmClass> Classes = new List<VmClass>();
        public List<VmThread> Threads = new List<VmThread>();
        public Dictionary<long, VmObject> Objects = new Dictionary<long, VmObject>();
    }

    public class VmClass
    {
        public long ID;
        public string Signature;
        public long SuperclassID;
        public List<VmMember> Fields = new List<VmMember>();
        public List<VmMember> Methods = new List<VmMember>();
    }

    /// <summary>
    /// A field or a method; Variables and ArgumentCount are a method's.
    /// </summary>
    public class VmMember
    {
        public int ID;
        public string Name;
        public string Signature;
        public int Modifiers = 1;
        public int ArgumentCount;
        public List<VmLocal> Variables = new List<VmLocal>();
    }

    public class VmLocal
    {
        public long CodeIndex;
        public int Length;
        public string Name;
        public string Signature;
        public string GenericSignature = "";
        public int Slot;
    }

    /// <summary>
    /// An object of ClassID with field values; Text makes it a string.
    /// </summary>
    public class VmObject
    {
        public long ClassID;
        public string Text;
        public Dictionary<int, VmValue> Fields = new Dictionary<int, VmValue>();
    }

    /// <summary>
    /// A tagged value: the JDWP tag character and Size big-endian bytes of Bits.
    /// </summary>
    public class VmValue
    {
        public byte Tag;
        public byte[] Data;

        public VmValue(char tag, long bits, int size)
        {
            Tag = (byte)tag;
            Data = new byte[size];
            for (int i = 0; i < size; i++)
                Data[i] = (byte)(bits >> (8 * (size - 1 - i)));
        }
    }

    public class VmLocation
    {
        public long ClassID;
        public int MethodID;
        public long Index;
    }

    /// <summary>
    /// One place a thread passes and the values of its frame's slots there.
    /// </summary>
    public class VmStep
    {
        public VmLocation Location;
        public Dictionary<int, VmValue> Locals = new Dictionary<int, VmValue>();
    }

    /// <summary>
    /// A thread stands at Path[Position] and, while not suspended, walks on to the end of Path, where it waits.
    /// With ThrowsObjectID set it throws that object there, uncaught, and ends.
    /// </summary>
    public class VmThread
    {
        public long ID;
        public string Name;
        public int Status = 1;
        public List<VmStep> Path = new List<VmStep>();
        public long ThrowsObjectID;
        public int Position;
        public int SuspendCount;

        public VmStep Current { get { return Path.Count > 0 ? Path[Position] : null; } }
    }
}
