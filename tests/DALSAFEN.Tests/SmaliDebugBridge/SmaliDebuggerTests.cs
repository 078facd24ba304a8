/*
 * Drives the static SmaliDebugger over a socket against a JdwpVirtualMachine built from the
 * ProgramModel that Program describes. The constructor subscribes to the log, initializes,
 * connects to the VM's port and reads its ID sizes. Dispose undoes these steps and pauses, so the
 * next test's connection begins after the old reader has stopped. Each test body runs inside
 * Bounded, so a reply that never comes fails the test instead of hanging it. Events are awaited
 * through ResumeUntil, which resumes the VM and returns the first matching event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JdwpVirtualMachine;
using SmaliDebugBridge;
using SmaliDebugBridge.Constants;
using SmaliDebugBridge.Data;
using Xunit;

namespace DALSAFEN.Tests.SmaliDebugBridge
{
    /// <summary>
    /// The debugger against the stand-in app VM, attached afresh for each test as the IDE attaches.
    /// </summary>
    public class SmaliDebuggerTests : IDisposable
    {
        /// <summary>
        /// These IDs both build the model and appear in the asserts: MainClass 0x100 prints as
        /// "Class ID: 256" and OnCreate 0x10 prints as "Method ID: 16".
        /// </summary>
        private const long MainClass = 0x100, ActivityClass = 0x200, MainThread = 1, BinderThread = 2;
        private const long ActivityObject = 0x5000, TitleString = 0x6000, ThrownObject = 0x7000;
        private const int OnCreate = 0x10, Helper = 0x11;

        /// <summary>
        /// xUnit creates a new instance of this class for every test, so each test gets its own VM
        /// and port. The field initializer runs before the constructor reads vm.Port.
        /// </summary>
        private readonly VirtualMachine vm = new VirtualMachine(Program());
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

        public SmaliDebuggerTests()
        {
            // The event is static, so this handler must be removed in Dispose; otherwise later
            // tests would keep writing into this instance's queue.
            SmaliDebugger.OnLogMessage += log.Enqueue;
            SmaliDebugger.Initialize();
            Bounded(() =>
            {
                // Connecting runs under Bounded, so a VM that never answers fails the test after
                // 20 seconds.
                Assert.True(SmaliDebugger.Connect(vm.Port));
                SmaliDebugger.ReadVariableIDSizes();
            });
        }

        public void Dispose()
        {
            SmaliDebugger.Disconnect();
            SmaliDebugger.OnLogMessage -= log.Enqueue;
            vm.Dispose();
            // The connection's reader thread sees its stop flag within its 20 ms poll; the next test connects after.
            Thread.Sleep(100);
        }

        [Fact]
        public void AttachesAndListsThreadsThatSuspendAndResume() => Bounded(() =>
        {
            // This line is the message that ReadVariableIDSizes logged in the constructor.
            Assert.Contains("Variable Sizes: FieldID: 4, MethodID: 4, ObjectID: 8, ReferenceTypeID: 8, FrameID: 8", log);
            Assert.Equal(new[] { "main Running", "Binder:4242_1 Wait" }, SmaliDebugger.GetThreads().Select(t => t.Name + " " + t.Status));
            // The single top-level group is the model's ThreadGroupID of 7.
            Assert.Equal(new List<long> { 7 }, SmaliDebugger.GetTopLevelThreadGroups());

            // The counts imply that each thread starts with one suspension at attach.
            // SuspendThread raises it to 2 and SuspendVM to 3; ResumeVM and ResumeThread bring it
            // back to 1; ResumeAllThreads brings it to 0.
            Assert.True(SmaliDebugger.SuspendThread(BinderThread));
            SmaliDebugger.SuspendVM();
            Assert.Equal(3, SmaliDebugger.GetThreadSuspendCount(BinderThread));
            SmaliDebugger.ResumeVM();
            Assert.True(SmaliDebugger.ResumeThread(BinderThread));
            Assert.Equal(1, SmaliDebugger.GetThreadSuspendCount(BinderThread));
            Assert.True(SmaliDebugger.ResumeAllThreads());
            Assert.Equal(0, SmaliDebugger.GetThreadSuspendCount(BinderThread));
        });

        [Fact]
        public void FindsAClassWithItsMethodsAndTheFieldsOfItsHierarchy() => Bounded(() =>
        {
            var cls = SmaliDebugger.GetClasses().Single(c => c.Signature == "Lcom/example/app/MainActivity;");
            Assert.Equal(MainClass, cls.ReferenceTypeID);
            Assert.Equal(new[] { "onCreate(Landroid/os/Bundle;)V", "helper()V" },
                SmaliDebugger.GetDirectMethods(cls.ReferenceTypeID).Select(m => m.Name + m.Signature));
            // Title is MainActivity's own field. MResumed comes from Activity through
            // SuperclassID, so the class's own fields are listed before the superclass's.
            Assert.Equal(new[] { "title", "mResumed" }, SmaliDebugger.GetAllFields(cls.ReferenceTypeID).Select(f => f.Name));
            Assert.Equal("helper", SmaliDebugger.GetMethod(MainClass, Helper).Name);
            // The object's model entry has ClassID MainClass.
            Assert.Equal(MainClass, SmaliDebugger.GetReferenceType(ActivityObject));
        });

        [Fact]
        public void BreakpointStopsTheThreadWhoseFrameValuesThenRead() => Bounded(() =>
        {
            // Index 4 of onCreate is the stop step in the main thread's path. Resuming walks
            // onCreate 0 and 2 and helper 0 and 1 before reaching it.
            int request = SmaliDebugger.SetBreakpoint(new CodeLocation(TypeTag.Class, MainClass, OnCreate, 4));
            var hit = ResumeUntil<CodeLocation>(h => SmaliDebugger.OnBreakpointHit += h, h => SmaliDebugger.OnBreakpointHit -= h);

            Assert.Equal(request, hit.Item1);
            Assert.Equal(MainThread, hit.Item2);
            Assert.Equal("Class ID: 256, Method ID: 16, Index: 4", hit.Item3.ToString());
            var frame = SmaliDebugger.GetFrames(MainThread).Single();
            Assert.Equal(hit.Item3.ToString(), frame.Location.ToString());

            var variables = SmaliDebugger.GetVariableTable(MainClass, OnCreate);
            // The end index is the start index plus the length: items runs from 2 over 10 units to
            // 12, and the Local helper gives every other variable 4 plus 8, which is 12.
            Assert.Equal(new[] { "items 0 2-12", "letter 1 4-12", "count 2 4-12", "total 3 4-12", "title 5 4-12" },
                variables.Select(v => $"{v.Name} {v.Slot} {v.StartCodeIndex}-{v.EndCodeIndex}"));

            // Skip(1) drops items in slot 0. Slots 1, 2, 3 and 5 are read with tags matching the
            // stop step's locals.
            var values = SmaliDebugger.GetValues(MainThread, frame.ID, variables.Skip(1).Select(v => v.Slot).ToList(),
                new List<Tag> { Tag.Char, Tag.Int, Tag.Long, Tag.Object });
            // Slot 5 holds TitleString's object ID. LoadActualData turns it into that object's
            // text, "Hello".
            values.ForEach(v => v.LoadActualData());
            Assert.Equal(new object[] { 'x', -2, 1234567890123L, "Hello" }, values.Select(v => v.DataObject));

            // 0x20 is title and 0x21 is mResumed. The mResumed value stored as 1 reads back as
            // true.
            var fields = SmaliDebugger.GetValues(ActivityObject, new List<int> { 0x20, 0x21 });
            fields.ForEach(v => v.LoadActualData());
            Assert.Equal(new object[] { "Hello", true }, fields.Select(v => v.DataObject));
        });

        [Fact]
        public void AReplyItsHandlerCannotReadStillReleasesTheCaller() => Bounded(() =>
        {
            // Field 0x22 is modelled with tag '?' and length 0. The call must still return, with
            // an empty list, rather than run until Bounded gives up.
            Assert.Empty(SmaliDebugger.GetValues(ActivityObject, new List<int> { 0x22 }));
        });

        [Fact]
        public void StepOverStopsAtTheNextPlaceInTheSameMethod() => Bounded(() =>
        {
            // Stopping at index 2 puts the thread just before the path enters helper.
            SmaliDebugger.SetBreakpoint(new CodeLocation(TypeTag.Class, MainClass, OnCreate, 2));
            ResumeUntil<CodeLocation>(h => SmaliDebugger.OnBreakpointHit += h, h => SmaliDebugger.OnBreakpointHit -= h);

            // Stepping over skips helper's steps 0 and 1, so the next stop is onCreate index 4.
            int request = SmaliDebugger.RequestStep(MainThread, StepSize.Min, StepDepth.Over);
            var step = ResumeUntil<CodeLocation>(h => SmaliDebugger.OnStepHit += h, h => SmaliDebugger.OnStepHit -= h);

            Assert.Equal(request, step.Item1);
            Assert.Equal("Class ID: 256, Method ID: 16, Index: 4", step.Item3.ToString());
            // The step request is cleared by its own ID once it has fired.
            Assert.True(SmaliDebugger.ClearEvent(EventKind.SingleStep, request));
        });

        [Fact]
        public void UncaughtExceptionIsReportedWhereItIsThrown() => Bounded(() =>
        {
            // No breakpoint is set, so resuming runs the whole path. The thread throws
            // ThrownObject at its last step, onCreate index 6.
            int request = SmaliDebugger.RegisterExceptionHandler();
            var thrown = ResumeUntil<JavaException>(h => SmaliDebugger.OnException += h, h => SmaliDebugger.OnException -= h);

            Assert.Equal(request, thrown.Item1);
            Assert.Equal(MainThread, thrown.Item2);
            Assert.Equal(ThrownObject, thrown.Item3.ExceptionObjectID);
            Assert.Equal("Class ID: 256, Method ID: 16, Index: 6", thrown.Item3.Location.ToString());
        });

        [Fact]
        public void DetachClosesTheConnection() => Bounded(() =>
        {
            SmaliDebugger.Disconnect();

            // Detached is the VM's signal that the debugger has closed the socket. After that,
            // GetThreads yields nothing.
            Assert.True(vm.Detached.WaitOne(TimeSpan.FromSeconds(5)));
            Assert.Empty(SmaliDebugger.GetThreads());
        });

        /// <summary>
        /// A debugger call waits for its reply without a limit, so each test runs under one.
        /// </summary>
        private static void Bounded(Action test)
        {
            // Task.WhenAny returns whichever task finishes first. The assert fails with the
            // message if the 20-second delay wins.
            var task = Task.Run(test);
            Assert.True(Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(20))).Result == task, "the debugger still waits for the VM");
            // GetAwaiter().GetResult() rethrows the test's own exception without wrapping it in an
            // AggregateException, so xUnit reports the real failure.
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Resumes the VM and gives the (request ID, thread ID, data) of the event it then sends.
        /// </summary>
        private static Tuple<int, long, T> ResumeUntil<T>(Action<Action<int, long, T>> subscribe, Action<Action<int, long, T>> unsubscribe)
        {
            // The handler fills this from the debugger's event thread and then sets arrived; it is
            // read only after the wait succeeds.
            Tuple<int, long, T> received = null;
            var arrived = new ManualResetEvent(false);
            Action<int, long, T> handler = (request, thread, data) =>
            {
                received = Tuple.Create(request, thread, data);
                arrived.Set();
            };

            // The handler is subscribed before ResumeVM, so an event sent at once is not missed.
            subscribe(handler);
            try
            {
                SmaliDebugger.ResumeVM();
                Assert.True(arrived.WaitOne(TimeSpan.FromSeconds(5)), "no event from the VM");
                return received;
            }
            finally
            {
                // Unsubscribing in finally stops the static event from keeping this handler after
                // a timeout or failure.
                unsubscribe(handler);
            }
        }

        /// <summary>
        /// An activity whose main thread runs onCreate through helper() and throws at its end.
        /// </summary>
        private static ProgramModel Program()
        {
            // The superclass link to Activity is what brings mResumed into GetAllFields.
            var main = new VmClass { ID = MainClass, Signature = "Lcom/example/app/MainActivity;", SuperclassID = ActivityClass };
            main.Fields.Add(new VmMember { ID = 0x20, Name = "title", Signature = "Ljava/lang/String;" });
            main.Methods.Add(new VmMember { ID = OnCreate, Name = "onCreate", Signature = "(Landroid/os/Bundle;)V", ArgumentCount = 2 });
            main.Methods.Add(new VmMember { ID = Helper, Name = "helper", Signature = "()V" });
            // Items has a wider code range than the Local helper gives, starting at 2 with length
            // 10.
            main.Methods[0].Variables.AddRange(new[]
            {
                new VmLocal { CodeIndex = 2, Length = 10, Name = "items", Signature = "Ljava/util/List;", GenericSignature = "Ljava/util/List<Ljava/lang/String;>;", Slot = 0 },
                Local("letter", "C", 1), Local("count", "I", 2), Local("total", "J", 3), Local("title", "Ljava/lang/String;", 5)
            });

            var activity = new VmClass { ID = ActivityClass, Signature = "Landroid/app/Activity;" };
            activity.Fields.Add(new VmMember { ID = 0x21, Name = "mResumed", Signature = "Z" });

            // Only this step carries local values. A breakpoint or step landing here reads slots
            // 1, 2, 3 and 5 from it.
            var stop = new VmStep { Location = new VmLocation { ClassID = MainClass, MethodID = OnCreate, Index = 4 } };
            stop.Locals[1] = new VmValue('C', 'x', 2);
            stop.Locals[2] = new VmValue('I', -2, 4);
            stop.Locals[3] = new VmValue('J', 1234567890123L, 8);
            stop.Locals[5] = new VmValue('s', TitleString, 8);

            var thread = new VmThread { ID = MainThread, Name = "main", ThrowsObjectID = ThrownObject };
            // The path runs in this order. onCreate index 6 comes last, which is where the thrown
            // object is reported.
            thread.Path.AddRange(new[] { At(OnCreate, 0), At(OnCreate, 2), At(Helper, 0), At(Helper, 1), stop, At(OnCreate, 6) });

            var model = new ProgramModel { ThreadGroupID = 7, Classes = { main, activity } };
            model.Threads.Add(thread);
            model.Threads.Add(new VmThread { ID = BinderThread, Name = "Binder:4242_1", Status = 4 });
            // The activity object's fields are keyed by the field IDs declared on the classes, and
            // 0x22 is the value with tag '?'.
            model.Objects[ActivityObject] = new VmObject { ClassID = MainClass };
            model.Objects[ActivityObject].Fields[0x20] = new VmValue('s', TitleString, 8);
            model.Objects[ActivityObject].Fields[0x21] = new VmValue('Z', 1, 1);
            model.Objects[ActivityObject].Fields[0x22] = new VmValue('?', 0, 0);
            // GetValues resolves a string reference through this entry's Text.
            model.Objects[TitleString] = new VmObject { ClassID = 0x300, Text = "Hello" };
            return model;
        }

        private static VmLocal Local(string name, string signature, int slot)
        {
            return new VmLocal { CodeIndex = 4, Length = 8, Name = name, Signature = signature, Slot = slot };
        }

        private static VmStep At(int method, long index)
        {
            return new VmStep { Location = new VmLocation { ClassID = MainClass, MethodID = method, Index = index } };
        }
    }
}
