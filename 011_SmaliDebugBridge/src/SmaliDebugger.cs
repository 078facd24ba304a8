/*
 * Sends commands to a debuggee over DebugConnection and turns the replies and the debuggee's own
 * event packets into .NET values and events. Each query follows the same steps. It builds a
 * CommandPacket and registers a reply handler and a wait handle under the packet's ID. It then
 * sends the packet and blocks until the connection's receive callback runs the handler, removes
 * both entries and signals the waiter. The handler writes its result into a local captured by the
 * calling method, so each public method returns synchronously once the reply is in. Command
 * packets from the debuggee are parsed on a pool task and raised as breakpoint, step and exception
 * events, and Disconnect releases any caller still waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SmaliDebugBridge.Constants;
using SmaliDebugBridge.Data;
using SmaliDebugBridge.Packets;
using Utilities;

namespace SmaliDebugBridge
{
    /// <summary>
    /// All state is static, so every caller shares one set of pending tables and one connection,
    /// and nearly every public method blocks for a full network round trip before returning.
    /// </summary>
    public static class SmaliDebugger
    {
        /// <summary>
        /// Maps the ID of a sent packet to the callback that parses its reply; an entry lives from
        /// registration in SendCommandPacket until its reply is handled or Disconnect clears the
        /// table. The dictionary also serves as the lock object for both pending tables.
        /// </summary>
        private static readonly Dictionary<int, Action<ReplyPacket>> ReplyPacketHandlers = new Dictionary<int, Action<ReplyPacket>>();
        /// <summary>
        /// Maps the same packet IDs to the event each sending thread waits on; entries are added
        /// and removed together with ReplyPacketHandlers, so the two tables always hold the same
        /// keys.
        /// </summary>
        private static readonly Dictionary<int, EventWaitHandle> ReplyPacketWaitHandles = new Dictionary<int, EventWaitHandle>();

        /// <summary>
        /// Filled by GetVariableIDSizes from the five 32-bit values of the IDSizes reply, in reply
        /// order: field, method, object, reference type and frame.
        /// </summary>
        private static int FieldIDSize;
        private static int MethodIDSize;
        private static int ObjectIDSize;
        private static int ReferenceTypeIDSize;
        private static int FrameIDSize;

        /// <summary>
        /// Set from the result of Connect and cleared at the end of Disconnect.
        /// </summary>
        private static bool IsAttached;

        /// <summary>
        /// Raised from a pool task with the request ID returned by SetBreakpoint, the thread ID and
        /// the hit location, not on the thread that set the breakpoint.
        /// </summary>
        public static event Action<int, long, CodeLocation> OnBreakpointHit;
        /// <summary>
        /// Raised the same way as OnBreakpointHit, carrying the request ID that RequestStep
        /// returned.
        /// </summary>
        public static event Action<int, long, CodeLocation> OnStepHit;
        /// <summary>
        /// Raised from a pool task with the request ID from RegisterExceptionHandler, the thread ID
        /// and the parsed exception.
        /// </summary>
        public static event Action<int, long, JavaException> OnException;
        /// <summary>
        /// Carries every diagnostic line; with no subscriber the messages are dropped. Subscribers
        /// can also run while the pending-table lock is held, because reply handlers log from
        /// inside it.
        /// </summary>
        public static event Action<string> OnLogMessage;

        /// <summary>
        /// Runs once, when the type is first used, so the receive callback is hooked before any
        /// command can be sent.
        /// </summary>
        static SmaliDebugger()
        {
            DebugConnection.OnPacketReceived += DebugConnection_OnPacketReceived;
        }

        /// <summary>
        /// Only logs; the static constructor has already hooked the connection, so nothing else
        /// needs preparing here.
        /// </summary>
        public static void Initialize()
        {
            LogMessage("Debugger initialized");
        }

        /// <summary>
        /// Returns DebugConnection's result unchanged and mirrors it in IsAttached, so a failed
        /// connect leaves IsAttached false.
        /// </summary>
        public static bool Connect(int port)
        {
            var connected = DebugConnection.Connect(port);
            IsAttached = connected;

            LogMessage($"Debugger connection status: {connected}");

            return connected;
        }

        /// <summary>
        /// Public entry to the ID size query; it blocks until the IDSizes reply is handled or
        /// Disconnect releases the wait.
        /// </summary>
        public static void ReadVariableIDSizes()
        {
            GetVariableIDSizes();
        }

        private static void GetVariableIDSizes()
        {
            LogMessage("Getting variable ID sizes");

            var packet = new CommandPacket(CommandSetIDs.VirtualMachine, (byte)VirtualMachineCommandSet.IDSizes);

            // The reply carries five 32-bit sizes in a row. A reply without data only logs,
            // leaving the sizes from any earlier call in place.
            SendCommandPacket(packet, p =>
            {
                if (p.HasData == false)
                {
                    LogMessage("Variable ID sizes packet does not contain any data!");
                    return;
                }

                FieldIDSize = p.BigReader.ReadInt32();
                MethodIDSize = p.BigReader.ReadInt32();
                ObjectIDSize = p.BigReader.ReadInt32();
                ReferenceTypeIDSize = p.BigReader.ReadInt32();
                FrameIDSize = p.BigReader.ReadInt32();

                p.ResetReader();

                LogMessage($"Variable Sizes: FieldID: {FieldIDSize}, MethodID: {MethodIDSize}, ObjectID: {ObjectIDSize}, ReferenceTypeID: {ReferenceTypeIDSize}, FrameID: {FrameIDSize}");
            });
        }

        /// <summary>
        /// Returns an empty list when the reply has an error code, has no data or fails the length
        /// check, so an empty result can mean either failure or no groups.
        /// </summary>
        public static List<long> GetTopLevelThreadGroups()
        {
            LogMessage("Getting top level thread groups");

            var result = new List<long>();

            var packet = new CommandPacket(CommandSetIDs.VirtualMachine, (byte)VirtualMachineCommandSet.TopLevelThreadGroups);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting top level thread groups failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var count = p.BigReader.ReadInt32();
                // The reply must be a 4-byte count followed by one 8-byte ID per group; for 3
                // groups that is 3 * 8 + 4 = 28 bytes, and any other length drops the whole reply.
                var length = count * 8 + 4;

                if (p.Data.Length != length)
                {
                    LogMessage($"Length mismatch! Expected: {length}, actual: {p.Data.Length}");
                    return;
                }

                for (var i = 0; i < count; i++)
                {
                    var id = p.BigReader.ReadInt64();

                    result.Add(id);
                }
            });

            return result;
        }

        /// <summary>
        /// Same layout and checks as GetTopLevelThreadGroups, applied to the list of all threads;
        /// GetThreads and ResumeAllThreads build on this result.
        /// </summary>
        public static List<long> GetThreadIDs()
        {
            LogMessage("Getting thread IDs");

            var result = new List<long>();

            var packet = new CommandPacket(CommandSetIDs.VirtualMachine, (byte)VirtualMachineCommandSet.AllThreads);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting thread IDs failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var count = p.BigReader.ReadInt32();
                // With 0 threads the reply must be exactly 4 bytes; with 10 threads, 10 * 8 + 4 =
                // 84 bytes.
                var length = count * 8 + 4;

                if (p.Data.Length != length)
                {
                    LogMessage($"Length mismatch! Expected: {length}, actual: {p.Data.Length}");
                    return;
                }

                for (var i = 0; i < count; i++)
                {
                    var id = p.BigReader.ReadInt64();
                    result.Add(id);
                }
            });

            return result;
        }

        /// <summary>
        /// Returns an empty name on any error or empty reply.
        /// </summary>
        public static string GetThreadName(long threadID)
        {
            LogMessage($"Getting thread name for ID: {threadID}");

            var result = "";

            var packet = new CommandPacket(CommandSetIDs.ThreadReference, (byte)ThreadReferenceCommandSet.Name);
            packet.SetNextValueAsInt64(threadID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting thread name failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                // The leading four data bytes are skipped and the rest decoded as ASCII; bytes
                // above 127 come out as '?'.
                result = Encoding.ASCII.GetString(p.Data.Skip(4).ToArray());
            });

            return result;
        }

        /// <summary>
        /// Costs one AllThreads round trip plus one Resume round trip per thread, sent one after
        /// another. A failed resume sets the result to false but the loop keeps resuming the rest;
        /// an empty thread list returns true.
        /// </summary>
        public static bool ResumeAllThreads()
        {
            LogMessage("Resuming all threads");

            var threadIDs = GetThreadIDs();

            var result = true;
            foreach (var threadID in threadIDs)
            {
                if (!ResumeThread(threadID))
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the reply carries no error code; the reply's data, if any, is not
        /// read.
        /// </summary>
        public static bool SuspendThread(long threadID)
        {
            LogMessage($"Suspending thread with ID: {threadID}");

            var result = false;

            var packet = new CommandPacket(CommandSetIDs.ThreadReference, (byte)ThreadReferenceCommandSet.Suspend);
            packet.SetNextValueAsInt64(threadID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Suspending thread failed. Error: {p.Errocode}");
                    return;
                }

                result = true;
            });

            return result;
        }

        /// <summary>
        /// Mirrors SuspendThread with the Resume command; true only for an error-free reply.
        /// </summary>
        public static bool ResumeThread(long threadID)
        {
            LogMessage($"Resuming thread with ID: {threadID}");

            var result = false;

            var packet = new CommandPacket(CommandSetIDs.ThreadReference, (byte)ThreadReferenceCommandSet.Resume);
            packet.SetNextValueAsInt64(threadID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Resuming thread failed. Error: {p.Errocode}");
                    return;
                }

                result = true;
            });

            return result;
        }

        /// <summary>
        /// Returns ThreadStatus.Undefined on failure. Otherwise the 32-bit status is cast without a
        /// range check, so a code outside the enum yields an unnamed enum value.
        /// </summary>
        public static ThreadStatus GetThreadStatus(long threadID)
        {
            LogMessage($"Getting thread status for thread ID: {threadID}");

            var status = ThreadStatus.Undefined;

            var packet = new CommandPacket(CommandSetIDs.ThreadReference, (byte)ThreadReferenceCommandSet.Status);
            packet.SetNextValueAsInt64(threadID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting thread status failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var threadStatus = p.BigReader.ReadInt32();
                status = (ThreadStatus)threadStatus;
            });

            return status;
        }

        /// <summary>
        /// Makes 1 + 2N blocking round trips for N threads: one list request, then a name request
        /// and a status request for each ID. A thread whose lookups fail still appears, with an
        /// empty name or Undefined status.
        /// </summary>
        public static List<JavaThread> GetThreads()
        {
            LogMessage("Getting all threads");

            var result = new List<JavaThread>();

            var threadIDs = GetThreadIDs();

            foreach (var id in threadIDs)
            {
                var name = GetThreadName(id);
                var status = GetThreadStatus(id);

                result.Add(new JavaThread(id, name, status));
            }

            return result;
        }

        /// <summary>
        /// startIndex and count are sent to the debuggee as given, including the default count of
        /// -1. Each frame in the reply is an 8-byte frame ID followed by a code location.
        /// </summary>
        public static List<JavaFrame> GetFrames(long threadID, int startIndex = 0, int count = -1)
        {
            LogMessage($"Getting frames for thread ID: {threadID}");

            var resultFrame = new List<JavaFrame>();

            var packet = new CommandPacket(CommandSetIDs.ThreadReference, (byte)ThreadReferenceCommandSet.Frames);
            packet.SetNextValueAsInt64(threadID);
            packet.SetNextValueAsInt(startIndex);
            packet.SetNextValueAsInt(count);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting thread frames failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                // Unlike the thread queries there is no length check here; the count alone drives
                // how many frames are read.
                var frameCount = p.BigReader.ReadInt32();

                for (int i = 0; i < frameCount; i++)
                {
                    long frameID = p.BigReader.ReadInt64();
                    var loc = p.BigReader.ReadCodeLocation();

                    var frame = new JavaFrame(frameID, loc);

                    resultFrame.Add(frame);
                }
            });

            return resultFrame;
        }

        /// <summary>
        /// Returns 0 on failure, which looks the same as a real suspend count of 0.
        /// </summary>
        public static int GetThreadSuspendCount(long threadID)
        {
            LogMessage($"Getting suspended count for thread ID: {threadID}");

            var packet = new CommandPacket(CommandSetIDs.ThreadReference, (byte)ThreadReferenceCommandSet.SuspendCount);
            packet.SetNextValueAsInt64(threadID);

            var result = 0;

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting suspended count failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                result = p.BigReader.ReadInt32();
            });

            return result;
        }

        /// <summary>
        /// Fetches the full class list on every call and scans it for the matching reference type
        /// ID. Returns the default value when nothing matches or the list request failed.
        /// </summary>
        public static JavaClass GetClass(long classID)
        {
            var allClasses = GetClasses();

            LogMessage($"Found {allClasses.Count} classes!");

            return allClasses.FirstOrDefault(c => c.ReferenceTypeID == classID);
        }

        /// <summary>
        /// Each entry is a type tag byte, an 8-byte reference type ID, the signature and generic
        /// signature strings and a 32-bit status, read in that order. The tag and status are cast
        /// to enums without checks.
        /// </summary>
        public static List<JavaClass> GetClasses()
        {
            LogMessage("Getting all classes");

            var result = new List<JavaClass>();

            var packet = new CommandPacket(CommandSetIDs.VirtualMachine, (byte)VirtualMachineCommandSet.AllClassesWithGeneric);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting all classes failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var length = p.BigReader.ReadInt32();

                for (int i = 0; i < length; i++)
                {
                    var tag = p.BigReader.ReadByte();
                    var tagTyped = (TypeTag)tag;

                    var refTypeID = p.BigReader.ReadInt64();
                    var signatureString = p.BigReader.ReadUTF8String();
                    var genericSignatureString = p.BigReader.ReadUTF8String();
                    var status = p.BigReader.ReadInt32();
                    var statusTyped = (ClassStatus)status;

                    var c = new JavaClass(tagTyped, refTypeID, signatureString, genericSignatureString, statusTyped);

                    result.Add(c);
                }
            });

            return result;
        }

        /// <summary>
        /// Uses DefaultReplyHandler, so a failure is only logged; the call still blocks until the
        /// reply arrives.
        /// </summary>
        public static void SuspendVM()
        {
            LogMessage("Suspending VM...");

            var packet = new CommandPacket(CommandSetIDs.VirtualMachine, (byte)VirtualMachineCommandSet.Suspend);

            SendCommandPacket(packet);
        }

        /// <summary>
        /// Same pattern as SuspendVM with the Resume command: failures are only logged.
        /// </summary>
        public static void ResumeVM()
        {
            LogMessage("Resuming VM...");

            var packet = new CommandPacket(CommandSetIDs.VirtualMachine, (byte)VirtualMachineCommandSet.Resume);

            SendCommandPacket(packet);
        }

        /// <summary>
        /// Returns -1 when the request fails, which makes the &gt; 0 checks in GetAllFields and
        /// GetAllMethods stop the upward walk.
        /// </summary>
        public static long GetSuperclassID(long classID)
        {
            LogMessage($"Getting superclass for class ID: {classID}");

            var result = -1L;

            var packet = new CommandPacket(CommandSetIDs.ClassType, (byte)ClassTypeCommandSet.Superclass);
            packet.SetNextValueAsInt64(classID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting super class failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                result = p.BigReader.ReadInt64();
            });

            return result;
        }

        /// <summary>
        /// Collects this type's own fields first, then recurses into the superclass, so the list
        /// runs from the most derived class upward. The superclass is looked up with the ID that
        /// GetClassObjectID returns, and the walk ends when that lookup gives 0 or less. For C
        /// extending B, where B's lookup returns -1, the result is C's fields followed by B's.
        /// </summary>
        public static List<JavaField> GetAllFields(long referenceTypeID)
        {
            var allFields = new List<JavaField>();

            var directFields = GetDirectFields(referenceTypeID);
            allFields.AddRange(directFields);

            var clID = GetClassObjectID(referenceTypeID);
            var superClassID = GetSuperclassID(clID);
            if (superClassID > 0)
            {
                var allSuperClassFields = GetAllFields(superClassID);
                allFields.AddRange(allSuperClassFields);
            }

            return allFields;
        }

        /// <summary>
        /// Returns an empty list when the reply has an error code or no data.
        /// </summary>
        public static List<JavaField> GetDirectFields(long referenceTypeID)
        {
            LogMessage($"Getting fields for reference type ID: {referenceTypeID}");

            var result = new List<JavaField>();

            // Fields of class type
            var packet = new CommandPacket(CommandSetIDs.ReferenceType, (byte)ReferenceTypeCommandSet.FieldsWithGeneric);
            packet.SetNextValueAsInt64(referenceTypeID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting fields failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                // Each field entry is a 32-bit field ID, name, signature, generic signature and
                // 32-bit modifier bits, read in that order; reading them in another order would
                // misalign every later entry.
                var declaredCount = p.BigReader.ReadInt32();

                for (int i = 0; i < declaredCount; i++)
                {
                    var fieldID = p.BigReader.ReadInt32();
                    var fieldName = p.BigReader.ReadUTF8String();
                    var fieldSignature = p.BigReader.ReadUTF8String();
                    var fieldSignatureGeneric = p.BigReader.ReadUTF8String();
                    var modBits = p.BigReader.ReadInt32();

                    var field = new JavaField(fieldID, fieldName, fieldSignature, fieldSignatureGeneric, modBits);
                    result.Add(field);
                }
            });

            return result;
        }

        /// <summary>
        /// Same walk as GetAllFields, but for methods. A method declared in several classes of the
        /// chain appears once per declaring class, the subclass entry first.
        /// </summary>
        public static List<JavaMethod> GetAllMethods(long referenceTypeID)
        {
            var allMethods = new List<JavaMethod>();

            var directMethods = GetDirectMethods(referenceTypeID);
            allMethods.AddRange(directMethods);

            var clID = GetClassObjectID(referenceTypeID);
            var superClassID = GetSuperclassID(clID);
            if (superClassID > 0)
            {
                var allSuperClassMethods = GetAllMethods(superClassID);
                allMethods.AddRange(allSuperClassMethods);
            }

            return allMethods;
        }

        public static List<JavaMethod> GetDirectMethods(long referenceTypeID)
        {
            LogMessage($"Getting methods for reference type ID: {referenceTypeID}");

            var result = new List<JavaMethod>();

            var packet = new CommandPacket(CommandSetIDs.ReferenceType, (byte)ReferenceTypeCommandSet.MethodsWithGeneric);
            packet.SetNextValueAsInt64(referenceTypeID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting methods failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                // Method entries follow the same layout as field entries: a 32-bit ID, three
                // strings and 32-bit modifier bits.
                var methodCount = p.BigReader.ReadInt32();

                for (int i = 0; i < methodCount; i++)
                {
                    var methodID = p.BigReader.ReadInt32();
                    var methodName = p.BigReader.ReadUTF8String();
                    var methodSignature = p.BigReader.ReadUTF8String();
                    var methodSignatureGeneric = p.BigReader.ReadUTF8String();
                    var modBits = p.BigReader.ReadInt32();

                    var method = new JavaMethod(methodID, methodName, methodSignature, methodSignatureGeneric, modBits);

                    result.Add(method);
                }
            });

            return result;
        }

        /// <summary>
        /// Searches the whole inheritance chain. Because a class's own methods come first, a
        /// matching ID in the class itself wins over one in a superclass; with no match the default
        /// value is returned.
        /// </summary>
        public static JavaMethod GetMethod(long classID, int methodID)
        {
            var methods = GetAllMethods(classID);
            return methods.FirstOrDefault(m => m.MethodID == methodID);
        }

        /// <summary>
        /// Returns 0 on failure, unlike the -1 that GetSuperclassID and GetReferenceType use.
        /// </summary>
        public static long GetClassObjectID(long referenceTypeID)
        {
            LogMessage($"Getting class object ID for reference type ID: {referenceTypeID}");

            long result = 0;

            var packet = new CommandPacket(CommandSetIDs.ReferenceType, (byte)ReferenceTypeCommandSet.ClassObject);
            packet.SetNextValueAsInt64(referenceTypeID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting class object ID failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                result = p.BigReader.ReadInt64();
            });

            return result;
        }

        /// <summary>
        /// The reply starts with a type tag byte that is read only to reach the 8-byte ID; -1 means
        /// the request failed.
        /// </summary>
        public static long GetReferenceType(long objectID)
        {
            LogMessage($"Getting reference type ID for object ID: {objectID}");

            var result = -1L;

            var packet = new CommandPacket(CommandSetIDs.ObjectReference, (byte)ObjectReferenceCommandSet.ReferenceType);
            packet.SetNextValueAsInt64(objectID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting fields failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var refTypeTag = p.BigReader.ReadByte();
                result = p.BigReader.ReadInt64();
            });

            return result;
        }

        /// <summary>
        /// Sends the object ID, then the field count and each field ID as 32-bit values in the
        /// order given; an empty fieldIDs list sends a count of 0.
        /// </summary>
        public static List<JavaValue> GetValues(long objectID, List<int> fieldIDs)
        {
            LogMessage($"Getting values for object ID: {objectID}");

            var result = new List<JavaValue>();

            var packet = new CommandPacket(CommandSetIDs.ObjectReference, (byte)ObjectReferenceCommandSet.GetValues);
            packet.SetNextValueAsInt64(objectID);
            packet.SetNextValueAsInt(fieldIDs.Count);

            foreach (var fieldID in fieldIDs)
            {
                packet.SetNextValueAsInt(fieldID);
            }

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting fields failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var valueCount = p.BigReader.ReadInt32();

                for (int i = 0; i < valueCount; i++)
                {
                    var valueTag = (Tag)p.BigReader.ReadByte();
                    // Each value is a tag byte followed by a payload whose width depends on the
                    // tag: an Int tag reads 4 more bytes, an Object tag 8. A tag
                    // GetByteCountForValueTag doesn't know throws inside the handler.
                    var byteCount = GetByteCountForValueTag(valueTag);

                    var valueBytes = p.BigReader.ReadBytes(byteCount);

                    var value = new JavaValue(valueTag, valueBytes.ToList());
                    result.Add(value);
                }
            });

            return result;
        }

        /// <summary>
        /// Returns an empty list when the reply has an error code or no data.
        /// </summary>
        public static List<JavaLocalVariable> GetVariableTable(long referenceTypeID, int methodID)
        {
            LogMessage($"Getting variable table for reference ID: {referenceTypeID}, method ID: {methodID}");

            var result = new List<JavaLocalVariable>();

            var packet = new CommandPacket(CommandSetIDs.Method, (byte)MethodCommandSet.VariableTableWithGeneric);
            packet.SetNextValueAsInt64(referenceTypeID);
            packet.SetNextValueAsInt(methodID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting variable table failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                // The argument count and each generic signature are read only to keep the reader
                // aligned. Each variable's end index is its start index plus its length; for
                // example, start 10 and length 6 give an end of 16.
                var argumentCount = p.BigReader.ReadInt32(); // ArgCnt

                var count = p.BigReader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    // Each variable entry is an 8-byte start index, name, signature, generic
                    // signature, 32-bit length and 32-bit slot; every variable is built with false
                    // as its last argument.
                    var codeIndex = p.BigReader.ReadInt64();
                    var name = p.BigReader.ReadUTF8String();
                    var signature = p.BigReader.ReadUTF8String();
                    var signatureGeneric = p.BigReader.ReadUTF8String();
                    var length = p.BigReader.ReadInt32();
                    var slot = p.BigReader.ReadInt32();

                    var v = new JavaLocalVariable(codeIndex, codeIndex + length, name, signature, slot, false);

                    result.Add(v);
                }
            });

            return result;
        }

        /// <summary>
        /// The reply holds one UTF-8 string; a failed request returns the initial result unchanged.
        /// </summary>
        public static string GetStringValue(long stringObjectID)
        {
            LogMessage($"Getting string value for string object ID: {stringObjectID}");

            var result = "";

            var packet = new CommandPacket(CommandSetIDs.StringReference, (byte)StringReferenceCommandSet.Value);
            packet.SetNextValueAsInt64(stringObjectID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting string value failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                result = p.BigReader.ReadUTF8String();
            });

            return result;
        }

        /// <summary>
        /// slots and tags are parallel lists: each slot is sent as a 32-bit index followed by its
        /// tag byte. tags needs at least slots.Count entries, or indexing throws before anything is
        /// sent.
        /// </summary>
        public static List<JavaValue> GetValues(long threadID, long frameID, List<int> slots, List<Tag> tags)
        {
            LogMessage($"Getting values for frameID: {frameID}");

            var result = new List<JavaValue>();

            var packet = new CommandPacket(CommandSetIDs.StackFrame, (byte)StackFrameCommandSet.GetValues);
            packet.SetNextValueAsInt64(threadID);
            packet.SetNextValueAsInt64(frameID);
            packet.SetNextValueAsInt(slots.Count);

            var i = 0;
            foreach (var slot in slots)
            {
                packet.SetNextValueAsInt(slot);
                packet.SetNextValueAsByte((byte)tags[i]);
                i++;
            }

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting values failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var valueCount = p.BigReader.ReadInt32();

                // A count that differs from the request discards the whole reply and returns an
                // empty list, since the values could no longer be paired with their slots.
                if (valueCount != slots.Count)
                {
                    LogMessage($"Error: Returned number of values differs from request number!");
                    return;
                }

                for (int j = 0; j < valueCount; j++)
                {
                    var valueTag = (Tag)p.BigReader.ReadByte();
                    // Widths come from GetByteCountForValueTag, as in the object GetValues: a Long
                    // slot reads 8 bytes, a Boolean 1.
                    var byteCount = GetByteCountForValueTag(valueTag);

                    var valueBytes = p.BigReader.ReadBytes(byteCount);

                    var value = new JavaValue(valueTag, valueBytes.ToList());
                    result.Add(value);
                }
            });

            return result;
        }

        /// <summary>
        /// Registers a breakpoint request limited to one location that suspends all threads when
        /// hit. Returns the request ID from the reply, or -1 on failure; OnBreakpointHit later
        /// reports this same ID.
        /// </summary>
        public static int SetBreakpoint(CodeLocation location)
        {
            LogMessage($"Setting breakpoint at location: {location}");

            var locMod = new EventMod(EventModKind.LocationOnly) { Location = location };
            var e = new Data.Event(EventKind.Breakpoint, SuspendPolicy.All, new List<EventMod>{locMod});

            return SetEvent(e);
        }

        /// <summary>
        /// Restricts the step to the given thread and excludes classes matching java.*, so steps
        /// don't stop inside those classes. Returns the request ID, which OnStepHit later reports,
        /// or -1 on failure.
        /// </summary>
        public static int RequestStep(long threadID, Constants.StepSize stepSize, Constants.StepDepth stepDepth)
        {
            LogMessage("Registering step event");

            var classMod = new EventMod(EventModKind.ClassExclude) { ClassPattern = "java.*" };
            var stepMod = new EventMod(EventModKind.Step) { Thread = threadID, StepSize = stepSize, StepDepth = stepDepth};
            var e = new Data.Event(EventKind.SingleStep, SuspendPolicy.All, new List<EventMod> { classMod, stepMod });

            return SetEvent(e);
        }

        /// <summary>
        /// Builds a single ExceptionOnly modifier with ExceptionOrNull 0, Caught 0 and Uncaught 1.
        /// Hits arrive through OnException with the returned request ID.
        /// </summary>
        public static int RegisterExceptionHandler()
        {
            LogMessage("Registering exception handler");

            var mod = new EventMod(EventModKind.ExceptionOnly) { ExceptionOrNull = 0, Caught = 0, Uncaught = 1 };
            var e = new Data.Event(EventKind.Exception, SuspendPolicy.All, mod);

            return SetEvent(e);
        }

        /// <summary>
        /// Serializes the event with GetBytes and appends it as the raw command body. The reply's
        /// 32-bit value is the request ID; -1 stays when the request fails or the reply is empty.
        /// </summary>
        private static int SetEvent(Data.Event e)
        {
            LogMessage($"Setting event: {e}");

            var result = -1;

            var packet = new CommandPacket(CommandSetIDs.EventRequest, (byte)EventRequestCommandSet.Set);
            packet.AppendRawData(e.GetBytes());

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Setting event failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                result = p.BigReader.ReadInt32();
            });

            return result;
        }

        /// <summary>
        /// The kind is sent alongside the ID, so it must be the kind the request was set with.
        /// Returns true only for an error-free reply.
        /// </summary>
        public static bool ClearEvent(EventKind eventKind, int eventID)
        {
            LogMessage($"Clearing event with ID: {eventID}, EventKind: {eventKind}");

            var result = false;

            var packet = new CommandPacket(CommandSetIDs.EventRequest, (byte)EventRequestCommandSet.Clear);
            packet.SetNextValueAsByte((byte)eventKind);
            packet.SetNextValueAsInt(eventID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Clearing event failed. Error: {p.Errocode}");
                    return;
                }

                result = true;
            });

            return result;
        }

        /// <summary>
        /// The leading type tag byte is read only to reach the 8-byte ID; returns 0 on failure.
        /// </summary>
        public static long GetReflectedType(long classObjectID)
        {
            LogMessage($"Getting reflected type for class object ID: {classObjectID}");

            long result = 0L;

            var packet = new CommandPacket(CommandSetIDs.ClassObjectReference, (byte)ClassObjectReferenceCommandSet.ReflectedType);
            packet.SetNextValueAsInt64(classObjectID);

            SendCommandPacket(packet, p =>
            {
                if (p.Errocode != ErrorCode.None)
                {
                    LogMessage($"Getting reflected type failed. Error: {p.Errocode}");
                    return;
                }

                if (p.HasData == false)
                {
                    LogMessage("Error: Answer packet has no data!");
                    return;
                }

                var typeTag = p.BigReader.ReadByte();
                result = p.BigReader.ReadInt64();
            });

            return result;
        }

        /// <summary>
        /// The only path for outgoing commands: register, send, then wait. Registering before
        /// sending means a reply that arrives at once still finds its handler. When the ID is
        /// already pending or sending fails, the call returns without waiting and the caller keeps
        /// its default result.
        /// </summary>
        private static void SendCommandPacket(BasePacket packet, Action<ReplyPacket> replyHandler = null)
        {
            if (replyHandler == null)
                replyHandler = DefaultReplyHandler;

            var packetID = packet.ID;
            // Each call waits on its own event, so concurrent senders with distinct packet IDs
            // block and wake independently.
            var resetEvent = new ManualResetEvent(false);

            // The tables are shared with the receiving threads and event subscribers, so they are
            // only touched under a lock on ReplyPacketHandlers.
            lock (ReplyPacketHandlers)
            {
                if (ReplyPacketHandlers.ContainsKey(packetID))
                {
                    LogMessage($"There is already a registered reply handler for packet ID: {packetID}");
                    return;
                }

                ReplyPacketWaitHandles.Add(packetID, resetEvent);
                ReplyPacketHandlers.Add(packetID, replyHandler);
            }

            var ok = DebugConnection.SendPacket(packet);
            if (ok == false)
            {
                LogMessage("Sending data failed!");
                return;
            }

            // The wait has no timeout. A reply that never arrives blocks the caller until Disconnect.
            resetEvent.WaitOne();
        }

        /// <summary>
        /// Parses a packet the debuggee sends on its own on a pool task, so the receive callback
        /// isn't held while event subscribers run. The body is a suspend policy byte and an event
        /// count. For each event there is then a kind byte, a 32-bit request ID and kind-specific
        /// data.
        /// </summary>
        private static void HandleCommandPacket(CommandPacket packet)
        {
            Task.Run(() =>
            {
                // The suspend policy is read only to move the reader past it.
                var suspendPolicy = packet.BigReader.ReadByte();

                var eventCount = packet.BigReader.ReadInt32();

                for (int i = 0; i < eventCount; i++)
                {
                    var evKindByte = packet.BigReader.ReadByte();
                    var ev = (EventKind)evKindByte;

                    var requestID = packet.BigReader.ReadInt32();

                    switch (ev)
                    {
                        // Event kinds in this group are accepted without reading any payload or
                        // raising any event.
                        case EventKind.ThreadStart:
                            break;
                        case EventKind.ThreadEnd:
                            break;
                        case EventKind.ClassPepare:
                            break;
                        case EventKind.ClassUnload:
                            break;
                        case EventKind.FieldAccess:
                            break;
                        case EventKind.FieldModification:
                            break;
                        case EventKind.SingleStep:
                        // Step and breakpoint events share one layout, an 8-byte thread ID and a
                        // code location, so both are read once and then routed by kind.
                        case EventKind.Breakpoint:
                            {
                                var threadID = packet.BigReader.ReadInt64();
                                var loc = packet.BigReader.ReadCodeLocation();

                                switch (ev)
                                {
                                    case EventKind.SingleStep:
                                        StepHit(requestID, threadID, loc);
                                        break;
                                    case EventKind.Breakpoint:
                                        BreakpointHit(requestID, threadID, loc);
                                        break;
                                }

                                break;
                            }
                        case EventKind.MethodEntry:
                            break;
                        case EventKind.MethodExit:
                            break;
                        case EventKind.Exception:
                            {
                                // An exception event carries the throw location, then a tag byte
                                // and an 8-byte exception object ID, then the catch location; the
                                // tag is read only to reach the ID.
                                var threadID = packet.BigReader.ReadInt64();

                                var loc = packet.BigReader.ReadCodeLocation();

                                var tag = (Tag) packet.BigReader.ReadByte();
                                var exceptionId = packet.BigReader.ReadInt64();
                                var catchLocation = packet.BigReader.ReadCodeLocation();
                                var exception = new JavaException(loc, exceptionId, catchLocation);

                                Exception(requestID, threadID, exception);

                                break;
                            }
                        default:
                            // An unknown kind throws inside the task, which ends the parse of that
                            // packet, so events after it are not raised.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            });
        }

        /// <summary>
        /// Receives every packet from DebugConnection. Command packets go to HandleCommandPacket,
        /// and replies are matched to a pending sender by packet ID. A reply with no pending entry
        /// is logged and dropped, and any other packet type throws.
        /// </summary>
        private static void DebugConnection_OnPacketReceived(BasePacket packet)
        {
            var type = packet.PacketType;

            switch (type)
            {
                case PacketType.Command:
                    var cp = packet as CommandPacket;
                    HandleCommandPacket(cp);
                    return;
                case PacketType.Reply:
                    var rp = packet as ReplyPacket;
                    var id = packet.ID;

                    // The handler runs while this lock is held, so a reply handler must not send
                    // another command: its wait could only end through a reply that needs this
                    // same lock.
                    lock (ReplyPacketHandlers)
                    {
                        if (!ReplyPacketHandlers.ContainsKey(id))
                        {
                            LogMessage($"Can't find reply handler for ID: {id}");
                            return;
                        }

                        // The handler runs before the entries are removed and the waiter is
                        // released. The blocked caller therefore always reads a result the handler
                        // has already written; a handler that throws still releases it.
                        var replyHandler = ReplyPacketHandlers[id];
                        try
                        {
                            replyHandler(rp);
                        }
                        finally
                        {
                            var resetEvent = ReplyPacketWaitHandles[id];
                            ReplyPacketHandlers.Remove(id);
                            ReplyPacketWaitHandles.Remove(id);

                            // The event is set after both entries are removed, so the packet ID is
                            // already free to register again when the waiter resumes.
                            resetEvent.Set();
                        }
                    }
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs on the HandleCommandPacket task; with no subscriber the hit is dropped.
        /// </summary>
        private static void BreakpointHit(int requestID, long threadID, CodeLocation location)
        {
            OnBreakpointHit?.Invoke(requestID, threadID, location);
        }

        /// <summary>
        /// Same as BreakpointHit, but for single-step events.
        /// </summary>
        private static void StepHit(int requestID, long threadID, CodeLocation location)
        {
            OnStepHit?.Invoke(requestID, threadID, location);
        }

        /// <summary>
        /// Same as BreakpointHit, but for exception events.
        /// </summary>
        private static void Exception(int requestID, long threadID, JavaException exception)
        {
            OnException?.Invoke(requestID, threadID, exception);
        }

        /// <summary>
        /// Every diagnostic in the class passes through here; when OnLogMessage has no subscriber
        /// nothing is recorded.
        /// </summary>
        private static void LogMessage(string msg)
        {
            OnLogMessage?.Invoke(msg);
        }

        /// <summary>
        /// Used for commands whose reply has nothing to parse. Any data present counts as unhandled
        /// and is only logged by its length.
        /// </summary>
        private static void DefaultReplyHandler(ReplyPacket packet)
        {
            if (packet.Errocode != ErrorCode.None)
            {
                LogMessage($"Packet '{packet.ID}' returned errocode '{packet.Errocode}'!");
            }

            if (packet.HasData)
            {
                LogMessage($"Packet '{packet.ID}' has {packet.Data.Length} bytes of unhandled data!");
            }
        }

        /// <summary>
        /// Payload widths by tag: references and 64-bit numbers take 8 bytes, Int and Float 4, Char
        /// and Short 2, Byte and Boolean 1, Void none. For example a Double value reads 8 bytes
        /// after its tag. Any other tag throws ArgumentOutOfRangeException.
        /// </summary>
        private static int GetByteCountForValueTag(Tag tag)
        {
            switch (tag)
            {
                case Tag.Array:
                case Tag.Object:
                case Tag.String:
                case Tag.Thread:
                case Tag.ThreadGroup:
                case Tag.ClassLoader:
                case Tag.ClassObject:
                case Tag.Long:
                case Tag.Double:
                    return 8;
                case Tag.Byte:
                case Tag.Boolean:
                    return 1;
                case Tag.Char:
                case Tag.Short:
                    return 2;
                case Tag.Int:
                case Tag.Float:
                    return 4;
                case Tag.Void:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }
        }

        /// <summary>
        /// Clears the pending tables and signals their wait handles, so a caller still blocked in
        /// SendCommandPacket returns its default result.
        /// </summary>
        public static void Disconnect()
        {
            DebugConnection.Disconnect();

            lock (ReplyPacketHandlers)
            {
                // Signalling and clearing under the lock means a reply that arrives now waits for
                // the lock, then finds no entry and is dropped instead of touching a released
                // caller's result.
                foreach (var resetEvent in ReplyPacketWaitHandles.Values)
                    resetEvent.Set();
                ReplyPacketHandlers.Clear();
                ReplyPacketWaitHandles.Clear();
            }
            // IsAttached drops to false only after every pending caller has been released.
            IsAttached = false;

            LogMessage("Debugger disconnected");
        }
    }
}
