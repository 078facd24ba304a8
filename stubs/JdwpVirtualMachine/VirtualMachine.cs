// Stand-in for an Android app's virtual machine as a debugger reaches it through "adb forward tcp:PORT jdwp:PID":
// a JDWP agent on 127.0.0.1 that reports the ID sizes Android does (field 4, method 4, object 8, reference
// type 8, frame 8) and runs the ProgramModel it is given. It answers the commands SmaliDebugBridge sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace JdwpVirtualMachine
{
    /// <summary>
    /// Serves one debugger at a time. The app waits for its debugger: every thread is suspended once until
    /// the VM or the thread is resumed. On detach the event requests go and every thread runs on.
    /// </summary>
    public class VirtualMachine : IDisposable
    {
        /// <summary>
        /// Accepts one debugger at a time on a loopback port, answers each JDWP command packet from
        /// the ProgramModel, and moves threads along their fixed paths only inside Run, which is
        /// called after a resume command and after detach, sending Event.Composite packets for the
        /// requests that match. A real Android VM runs its threads on its own, whether or not a
        /// command arrives, and answers many more commands; here any command not listed gets
        /// NOT_IMPLEMENTED.
        /// </summary>
        private const string Handshake = "JDWP-Handshake";

        private readonly ProgramModel program;
        private readonly TcpListener listener;
        private readonly List<EventRequest> requests = new List<EventRequest>();
        private TcpClient client;
        private Stream stream;
        private int nextRequestID = 1;
        private int nextPacketID = 1;

        /// <summary>
        /// Set when a debugger has closed its connection.
        /// </summary>
        public readonly ManualResetEvent Detached = new ManualResetEvent(false);

        public int Port { get; private set; }

        public VirtualMachine(ProgramModel program, int port = 0)
        {
            this.program = program;
            program.Threads.ForEach(t => t.SuspendCount = 1);

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;

            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            if (client != null)
                client.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    client = listener.AcceptTcpClient();
                    stream = client.GetStream();
                    try
                    {
                        byte[] handshake = ReadExactly(14);
                        if (Encoding.ASCII.GetString(handshake) != Handshake)
                            continue;
                        stream.Write(handshake, 0, 14);

                        while (true)
                            ReadAndAnswer();
                    }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                    finally
                    {
                        client.Close();
                        requests.Clear();
                        program.Threads.ForEach(t => t.SuspendCount = 0);
                        Run();
                        Detached.Set();
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    throw new EndOfStreamException();
            return buffer;
        }

        private void ReadAndAnswer()
        {
            var header = new JdwpReader(ReadExactly(11));
            int length = header.Int();
            int id = header.Int();
            byte flags = header.Byte();
            int set = header.Byte();
            int command = header.Byte();
            var reader = new JdwpReader(ReadExactly(length - 11));
            if (flags != 0)
                return;

            var body = new JdwpWriter();
            bool resumed = false;
            short error;
            try
            {
                error = Answer(set << 8 | command, reader, body, ref resumed);
            }
            catch (EndOfStreamException)
            {
                error = 103; // ILLEGAL_ARGUMENT: the command was shorter than its layout
            }

            var reply = new JdwpWriter();
            byte[] data = error == 0 ? body.ToArray() : new byte[0];
            reply.Int(11 + data.Length);
            reply.Int(id);
            reply.Byte(0x80);
            reply.Short(error);
            reply.Bytes(data);
            Send(reply);

            if (resumed)
                Run();
        }

        private void Send(JdwpWriter packet)
        {
            byte[] bytes = packet.ToArray();
            if (stream != null && client.Connected)
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the reply body and gives the JDWP error code; resumed tells that threads may run after it.
        /// </summary>
        private short Answer(int command, JdwpReader r, JdwpWriter w, ref bool resumed)
        {
            VmClass c;
            VmThread t;
            VmObject o;
            switch (command)
            {
                case 0x0101: // VirtualMachine.Version
                    // The version reply is fixed (this description, JDWP 1.6, VM name Dalvik)
                    // rather than taken from a running VM.
                    w.String("JDWP stand-in");
                    w.Int(1);
                    w.Int(6);
                    w.String("0");
                    w.String("Dalvik");
                    return 0;
                case 0x0104: // VirtualMachine.AllThreads
                    w.Int(program.Threads.Count);
                    program.Threads.ForEach(x => w.Long(x.ID));
                    return 0;
                case 0x0105: // VirtualMachine.TopLevelThreadGroups
                    w.Int(1);
                    w.Long(program.ThreadGroupID);
                    return 0;
                case 0x0107: // VirtualMachine.IDSizes
                    w.Int(4);
                    w.Int(4);
                    w.Int(8);
                    w.Int(8);
                    w.Int(8);
                    return 0;
                case 0x0108: // VirtualMachine.Suspend
                    program.Threads.ForEach(x => x.SuspendCount++);
                    return 0;
                case 0x0109: // VirtualMachine.Resume
                    program.Threads.ForEach(x => x.SuspendCount = Math.Max(0, x.SuspendCount - 1));
                    resumed = true;
                    return 0;
                case 0x0114: // VirtualMachine.AllClassesWithGeneric
                    w.Int(program.Classes.Count);
                    foreach (var x in program.Classes)
                    {
                        // Every class is reported with reference type tag 1, status 7 and an empty
                        // generic signature, whereas a real VM gives tag 2 for interfaces and 3
                        // for arrays, along with each class's actual status and any generic
                        // signature.
                        w.Byte(1);
                        w.Long(x.ID);
                        w.String(x.Signature);
                        w.String("");
                        w.Int(7); // verified, prepared, initialized
                    }
                    return 0;
                case 0x020B: // ReferenceType.ClassObject
                case 0x0301: // ClassType.Superclass
                    if ((c = FindClass(r.Long())) == null)
                        return 21; // INVALID_CLASS
                    w.Long(command == 0x020B ? c.ID : c.SuperclassID);
                    return 0;
                case 0x020E: // ReferenceType.FieldsWithGeneric
                case 0x020F: // ReferenceType.MethodsWithGeneric
                    if ((c = FindClass(r.Long())) == null)
                        return 21;
                    var members = command == 0x020E ? c.Fields : c.Methods;
                    w.Int(members.Count);
                    foreach (var m in members)
                    {
                        w.Int(m.ID);
                        w.String(m.Name);
                        w.String(m.Signature);
                        // Generic signatures of fields and methods are always empty here, while a
                        // real VM reports them where the class has them.
                        w.String("");
                        w.Int(m.Modifiers);
                    }
                    return 0;
                case 0x0605: // Method.VariableTableWithGeneric
                    if ((c = FindClass(r.Long())) == null)
                        return 21;
                    int methodID = r.Int();
                    var method = c.Methods.FirstOrDefault(x => x.ID == methodID);
                    if (method == null)
                        return 23; // INVALID_METHODID
                    w.Int(method.ArgumentCount);
                    w.Int(method.Variables.Count);
                    foreach (var v in method.Variables)
                    {
                        w.Long(v.CodeIndex);
                        w.String(v.Name);
                        w.String(v.Signature);
                        w.String(v.GenericSignature);
                        w.Int(v.Length);
                        w.Int(v.Slot);
                    }
                    return 0;
                case 0x0901: // ObjectReference.ReferenceType
                    if (!program.Objects.TryGetValue(r.Long(), out o))
                        return 20; // INVALID_OBJECT
                    // The tag is always 1 (class), even for an object a real VM would report as an
                    // array.
                    w.Byte(1);
                    w.Long(o.ClassID);
                    return 0;
                case 0x0902: // ObjectReference.GetValues
                    if (!program.Objects.TryGetValue(r.Long(), out o))
                        return 20;
                    return WriteValues(r, w, slot => o.Fields.ContainsKey(slot) ? o.Fields[slot] : null, false, 25); // INVALID_FIELDID
                case 0x0A01: // StringReference.Value
                    if (!program.Objects.TryGetValue(r.Long(), out o) || o.Text == null)
                        return 506; // INVALID_STRING
                    w.String(o.Text);
                    return 0;
                case 0x0B01: // ThreadReference.Name
                case 0x0B02: // ThreadReference.Suspend
                case 0x0B03: // ThreadReference.Resume
                case 0x0B04: // ThreadReference.Status
                case 0x0B06: // ThreadReference.Frames
                case 0x0B0C: // ThreadReference.SuspendCount
                    long threadID = r.Long();
                    if ((t = program.Threads.FirstOrDefault(x => x.ID == threadID)) == null)
                        return 10; // INVALID_THREAD
                    return AnswerThread(command & 0xFF, t, r, w, ref resumed);
                case 0x0F01: // EventRequest.Set
                    return SetRequest(r, w);
                case 0x0F02: // EventRequest.Clear
                    byte kind = r.Byte();
                    int requestID = r.Int();
                    requests.RemoveAll(x => x.Kind == kind && x.ID == requestID);
                    return 0;
                case 0x1001: // StackFrame.GetValues
                    long frameThreadID = r.Long();
                    if ((t = program.Threads.FirstOrDefault(x => x.ID == frameThreadID)) == null)
                        return 10;
                    if (t.SuspendCount == 0)
                        return 13; // THREAD_NOT_SUSPENDED
                    if (t.Current == null || r.Long() != FrameID(t))
                        return 30; // INVALID_FRAMEID
                    return WriteValues(r, w, slot => t.Current.Locals.ContainsKey(slot) ? t.Current.Locals[slot] : null, true, 35); // INVALID_SLOT
                case 0x1101: // ClassObjectReference.ReflectedType
                    if ((c = FindClass(r.Long())) == null)
                        return 20;
                    w.Byte(1);
                    w.Long(c.ID);
                    return 0;
                default:
                    return 99; // NOT_IMPLEMENTED
            }
        }

        private short AnswerThread(int command, VmThread t, JdwpReader r, JdwpWriter w, ref bool resumed)
        {
            switch (command)
            {
                case 1:
                    w.String(t.Name);
                    return 0;
                case 2:
                    t.SuspendCount++;
                    return 0;
                case 3:
                    t.SuspendCount = Math.Max(0, t.SuspendCount - 1);
                    resumed = true;
                    return 0;
                case 4:
                    w.Int(t.Status);
                    w.Int(t.SuspendCount > 0 ? 1 : 0);
                    return 0;
                case 6:
                    int start = r.Int(), length = r.Int();
                    if (t.SuspendCount == 0)
                        return 13;
                    // At most one frame exists, the thread's current step, so a real call stack of
                    // several frames is never shown.
                    int available = (t.Current == null ? 0 : 1) - start;
                    if (start < 0 || available < 0 || length > available)
                        return 503; // INVALID_INDEX
                    w.Int(length == -1 ? available : length);
                    if ((length == -1 ? available : length) == 1)
                    {
                        w.Long(FrameID(t));
                        w.Location(t.Current.Location);
                    }
                    return 0;
                default:
                    w.Int(t.SuspendCount);
                    return 0;
            }
        }

        /// <summary>
        /// Reads a count and per value an ID (and a signature byte for frame slots), and writes the tagged values.
        /// </summary>
        private static short WriteValues(JdwpReader r, JdwpWriter w, Func<int, VmValue> find, bool withSignature, short missing)
        {
            int count = r.Int();
            w.Int(count);
            for (int i = 0; i < count; i++)
            {
                var value = find(r.Int());
                // The slot's signature byte is read and ignored, and the stored value is returned
                // as it is, while a real VM uses that byte to read the slot.
                if (withSignature)
                    r.Byte();
                if (value == null)
                    return missing;
                w.Byte(value.Tag);
                w.Bytes(value.Data);
            }
            return 0;
        }

        private VmClass FindClass(long id)
        {
            return program.Classes.FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// A frame ID holds while the thread stands at one place.
        /// </summary>
        private static long FrameID(VmThread t)
        {
            return t.ID << 16 | (long)t.Position;
        }

        private short SetRequest(JdwpReader r, JdwpWriter w)
        {
            var request = new EventRequest { Kind = r.Byte(), Policy = r.Byte() };
            int modifiers = r.Int();
            for (int i = 0; i < modifiers; i++)
            {
                switch (r.Byte())
                {
                    // Count, Conditional, ClassOnly, InstanceOnly, FieldOnly and SourceNameMatch
                    // modifiers are read but have no effect here, unlike a real VM, which filters
                    // events by them.
                    case 1: // Count
                    case 2: // Conditional
                        r.Int();
                        break;
                    case 3: // ThreadOnly
                        request.Thread = r.Long();
                        break;
                    case 4: // ClassOnly
                    case 11: // InstanceOnly
                        r.Long();
                        break;
                    case 5: // ClassMatch
                        request.Patterns.Add("+" + r.String());
                        break;
                    case 6: // ClassExclude
                        request.Patterns.Add("-" + r.String());
                        break;
                    case 7: // LocationOnly
                        request.Location = new VmLocation();
                        r.Byte();
                        request.Location.ClassID = r.Long();
                        request.Location.MethodID = r.Int();
                        request.Location.Index = r.Long();
                        break;
                    case 8: // ExceptionOnly
                        // The exception class and the caught flag are ignored, so only uncaught
                        // exceptions ever produce an event.
                        r.Long();
                        r.Byte();
                        request.Uncaught = r.Byte() != 0;
                        break;
                    case 9: // FieldOnly
                        r.Long();
                        r.Int();
                        break;
                    case 10: // Step
                        request.Thread = r.Long();
                        // The step size is read and ignored.
                        r.Int();
                        request.StepDepth = r.Int();
                        break;
                    case 12: // SourceNameMatch
                        r.String();
                        break;
                    default:
                        return 103;
                }
            }
            if (!r.AtEnd)
                return 103;

            request.ID = nextRequestID++;
            requests.Add(request);
            w.Int(request.ID);
            return 0;
        }

        /// <summary>
        /// Lets every thread that is not suspended walk its path, sending the events that fire on the way.
        /// </summary>
        private void Run()
        {
            foreach (var t in program.Threads.Where(x => x.Current != null))
            {
                int startMethod = t.Current.Location.MethodID;
                while (t.SuspendCount == 0 && t.Position < t.Path.Count - 1)
                {
                    t.Position++;
                    var loc = t.Current.Location;
                    // Only breakpoint (kind 2) and single-step (kind 1) requests fire while
                    // walking; requests of other kinds are stored but never sent, except uncaught
                    // exceptions below. A step request fires on every step at depth 0, only on
                    // steps within the starting method at depth 1, and only on steps outside it at
                    // any other depth.
                    var fired = requests.Where(q => Applies(q, t, loc) && (q.Kind == 2
                        ? q.Location != null && q.Location.ClassID == loc.ClassID && q.Location.MethodID == loc.MethodID && q.Location.Index == loc.Index
                        : q.Kind == 1 && (q.StepDepth == 0 || (q.StepDepth == 1) == (loc.MethodID == startMethod)))).ToList();
                    SendEvents(t, fired, w => { w.Long(t.ID); w.Location(loc); });
                }

                if (t.SuspendCount == 0 && t.ThrowsObjectID != 0)
                {
                    var loc = t.Current.Location;
                    long thrown = t.ThrowsObjectID;
                    t.ThrowsObjectID = 0;
                    t.Status = 0; // ZOMBIE: an uncaught exception ends the thread
                    SendEvents(t, requests.Where(q => q.Kind == 4 && q.Uncaught && Applies(q, t, loc)).ToList(), w =>
                    {
                        w.Long(t.ID);
                        w.Location(loc);
                        w.Byte((byte)'L');
                        w.Long(thrown);
                        w.Location(new VmLocation()); // not caught
                    });
                }
            }
        }

        private bool Applies(EventRequest request, VmThread t, VmLocation loc)
        {
            if (request.Thread != 0 && request.Thread != t.ID)
                return false;
            var c = FindClass(loc.ClassID);
            string name = c == null ? "" : c.Signature.Substring(1, c.Signature.Length - 2).Replace('/', '.');
            return request.Patterns.All(p => (p[0] == '+') == Matches(p.Substring(1), name));
        }

        private static bool Matches(string pattern, string name)
        {
            if (pattern.StartsWith("*"))
                return name.EndsWith(pattern.Substring(1));
            if (pattern.EndsWith("*"))
                return name.StartsWith(pattern.Substring(0, pattern.Length - 1));
            return name == pattern;
        }

        /// <summary>
        /// Sends the fired requests as one Event.Composite command and suspends as their strictest policy says.
        /// </summary>
        private void SendEvents(VmThread t, List<EventRequest> fired, Action<JdwpWriter> writeBody)
        {
            if (fired.Count == 0)
                return;

            byte policy = fired.Max(q => q.Policy);
            var body = new JdwpWriter();
            body.Byte(policy);
            body.Int(fired.Count);
            foreach (var q in fired)
            {
                body.Byte(q.Kind);
                body.Int(q.ID);
                writeBody(body);
            }

            if (policy == 2)
                program.Threads.ForEach(x => x.SuspendCount++);
            else if (policy == 1)
                t.SuspendCount++;

            byte[] data = body.ToArray();
            var packet = new JdwpWriter();
            packet.Int(11 + data.Length);
            packet.Int(nextPacketID++);
            packet.Byte(0);
            packet.Byte(64);
            packet.Byte(100);
            packet.Bytes(data);
            Send(packet);
        }

        private class EventRequest
        {
            public byte Kind;
            public byte Policy;
            public int ID;
            public long Thread;
            public int StepDepth;
            public bool Uncaught;
            public VmLocation Location;
            public List<string> Patterns = new List<string>();
        }

        private class JdwpReader
        {
            private readonly BinaryReader reader;

            public JdwpReader(byte[] data)
            {
                reader = new BinaryReader(new MemoryStream(data));
            }

            public bool AtEnd { get { return reader.BaseStream.Position == reader.BaseStream.Length; } }

            public byte Byte() { return reader.ReadByte(); }

            public int Int() { return IPAddress.NetworkToHostOrder(reader.ReadInt32()); }

            public long Long() { return IPAddress.NetworkToHostOrder(reader.ReadInt64()); }

            public string String()
            {
                int length = Int();
                byte[] bytes = reader.ReadBytes(length);
                if (bytes.Length < length)
                    throw new EndOfStreamException();
                return Encoding.UTF8.GetString(bytes);
            }
        }

        private class JdwpWriter
        {
            private readonly MemoryStream memory = new MemoryStream();
            private readonly BinaryWriter writer;

            public JdwpWriter()
            {
                writer = new BinaryWriter(memory);
            }

            public void Byte(byte value) { writer.Write(value); }

            public void Short(short value) { writer.Write(IPAddress.HostToNetworkOrder(value)); }

            public void Int(int value) { writer.Write(IPAddress.HostToNetworkOrder(value)); }

            public void Long(long value) { writer.Write(IPAddress.HostToNetworkOrder(value)); }

            public void Bytes(byte[] value) { writer.Write(value); }

            public void String(string value)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                Int(bytes.Length);
                Bytes(bytes);
            }

            public void Location(VmLocation location)
            {
                Byte((byte)(location.ClassID == 0 ? 0 : 1));
                Long(location.ClassID);
                Int(location.MethodID);
                Long(location.Index);
            }

            public byte[] ToArray()
            {
                writer.Flush();
                return memory.ToArray();
            }
        }
    }
}
