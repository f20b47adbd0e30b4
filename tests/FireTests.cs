/*
 * Tests FTNSPKControl.Fire with a two-handler delegate. The first handler's target implements
 * ISynchronizeInvoke and always reports InvokeRequired; the second is an ordinary object. The test
 * expects the first handler to run through its target's Invoke and the second to be called with
 * the same argument. Fire must therefore check each handler's target on its own, not once for the
 * whole delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace SelroLix.NSPK.Tests
{
    public class FireTests
    {
        /// <summary>
        /// Invoke records the first argument and then runs the method through DynamicInvoke.
        /// BeginInvoke and EndInvoke throw, so the test fails if Fire uses the asynchronous path.
        /// </summary>
        private class Marshalling : ISynchronizeInvoke
        {
            public List<string> Invoked = new List<string>();
            public bool InvokeRequired { get { return true; } }
            public object Invoke(Delegate method, object[] args)
            {
                Invoked.Add((string)args[0]);
                return method.DynamicInvoke(args);
            }
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }
            public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }
            /// <summary>
            /// The body is empty; the call shows up only through the Invoked list.
            /// </summary>
            public void Handler(string text) { }
        }

        private class Plain
        {
            public List<string> Called = new List<string>();
            public void Handler(string text) { Called.Add(text); }
        }

        [Fact]
        public void EachHandlerIsMarshalledByItsOwnTarget()
        {
            Marshalling form = new Marshalling();
            Plain plain = new Plain();
            Action<string> del = form.Handler;
            // The multicast delegate holds form.Handler first and plain.Handler second.
            del += plain.Handler;

            FTNSPKControl.Fire(del, true, "event");

            Assert.Equal(new[] { "event" }, form.Invoked);
            Assert.Equal(new[] { "event" }, plain.Called);
        }
    }
}
