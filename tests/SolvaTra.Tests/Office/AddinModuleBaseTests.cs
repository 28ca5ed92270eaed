using System;
using System.Collections.Generic;
using System.Linq;
using global::Office.Common;
using global::Office.Common.Interop;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using Xunit;

namespace SolvaTra.Tests.Office
{
    public class AddinModuleBaseTests
    {
        private static readonly List<string> _calls = new List<string>();

        public sealed class Host
        {
            public string Version
            {
                get { return "16.0.4266"; }
            }
        }

        private sealed class First : ComponentBase
        {
            public First() { _calls.Add("First.ctor"); }
            public override string Name { get { return "First"; } }
            public override void Initialize() { _calls.Add("First.Init"); }
            public override void InitializeAsync() { _calls.Add("First.Async"); }
        }

        private sealed class Broken : ComponentBase
        {
            public Broken() { throw new InvalidOperationException("broken"); }
            public override string Name { get { return "Broken"; } }
        }

        private sealed class FailingInit : ComponentBase
        {
            public override string Name { get { return "FailingInit"; } }
            public override void Initialize()
            {
                _calls.Add("FailingInit.Init");
                throw new InvalidOperationException("init");
            }
        }

        private sealed class Second : ComponentBase
        {
            public Second() { _calls.Add("Second.ctor"); }
            public override string Name { get { return "Second"; } }
            public override void Initialize() { _calls.Add("Second.Init"); }
            public override void InitializeAsync() { _calls.Add("Second.Async"); }
        }

        private sealed class TestAddin : AddinModuleBase
        {
            public TestAddin()
                : base(LogManager.GetLogger(typeof(TestAddin)))
            {
            }

            public List<bool> Disconnects = new List<bool>();

            public void Quit()
            {
                OnQuit();
            }

            protected override void CtorInitialization()
            {
                SolvaTraContext.Context = new OutlookContext();
            }

            protected override void OnConnection()
            {
                CreateComponents(new List<Type> { typeof(First), typeof(Broken), typeof(FailingInit), typeof(Second) });
                InitComponents();
            }

            protected override void OnStartupComplete()
            {
                InitComponentsAsync();
            }

            protected override void DisconnectInner(bool isClosing)
            {
                Disconnects.Add(isClosing);
            }
        }

        [Fact]
        public void ConnectionCreatesRegistersAndInitializesComponentsInOrderPastFailingOnes()
        {
            _calls.Clear();
            var addin = new TestAddin();
            Array custom = new object[0];

            addin.OnConnection(new Host(), ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addin.OnStartupComplete(ref custom);

            Assert.Equal(16, SolvaTraContext.Context.OfficeVersion);
            Assert.Equal(new[] { "First", "FailingInit", "Second" }, SolvaTraContext.Context.Components.Keys.ToArray());
            Assert.Equal(new[] { "First.ctor", "Second.ctor", "First.Init", "FailingInit.Init", "Second.Init", "First.Async", "Second.Async" }, _calls);
        }

        [Fact]
        public void QuitDisconnectsOnceAsClosingAndTheLaterDisconnectionDoesNothing()
        {
            var addin = new TestAddin();
            Array custom = new object[0];

            addin.Quit();
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);

            Assert.Equal(new[] { true }, addin.Disconnects);
        }
    }
}
