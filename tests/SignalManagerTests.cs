/*
 * Checks which subscribers hear a SignalManager publish under each scope. The sender works over
 * the form's aggregator with module "Crm", and the listeners differ in aggregator, module and
 * subscription scope. Publishing with a wider scope is expected to reach progressively more
 * listeners, while a ModuleOnly subscriber in another module is never reached.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.Common.Wpf.Prism;
using Xunit;

namespace Renderer.Tests
{
    public class SignalManagerTests
    {
        /// <summary>
        /// The signal sent.
        /// </summary>
        private sealed class Ping
        {
        }

        [Fact]
        public void ASignalReachesTheSubscribersWithinTheNarrowerOfBothScopes()
        {
            var heard = new List<string>();
            var form = new EventAggregator();
            var sender = new SignalManager(form, "Crm");
            // Subscriptions keep their subscriber alive, so the lambdas are not lost before the
            // publishes run.
            SignalManager Listener(string name, IEventAggregator aggregator, string module, EventPubSubScope scope = EventPubSubScope.Global)
            {
                var manager = new SignalManager(aggregator, module);
                manager.Subscribe<Ping>(_ => heard.Add(name), scope, keepSubscriberReferenceAlive: true);
                return manager;
            }
            sender.Subscribe<Ping>(_ => heard.Add("self"), EventPubSubScope.Global, keepSubscriberReferenceAlive: true);
            // Same aggregator and module; same aggregator in another module; that module again but
            // subscribed ModuleOnly; a separate aggregator.
            var listeners = new[]
            {
                Listener("module", form, "Crm"),
                Listener("app", form, "Hr"),
                Listener("app, own module only", form, "Hr", EventPubSubScope.ModuleOnly),
                Listener("global", new EventAggregator(), "Crm"),
            };

            // A null scope calls the Publish overload without a scope argument.
            List<string> Publish(EventPubSubScope? scope)
            {
                heard.Clear();
                if (scope == null)
                {
                    sender.Publish(new Ping());
                }
                else
                {
                    sender.Publish(new Ping(), scope.Value);
                }
                return new List<string>(heard);
            }
            // Without a scope only the sender's own subscription hears the signal.
            Assert.Equal(new[] { "self" }, Publish(null));
            Assert.Equal(new[] { "self", "module" }, Publish(EventPubSubScope.ModuleOnly));
            Assert.Equal(new[] { "self", "module", "app" }, Publish(EventPubSubScope.Application));
            // Only Global crosses to the separate aggregator, and the ModuleOnly listener in "Hr"
            // hears none of the four publishes.
            Assert.Equal(new[] { "self", "module", "app", "global" }, Publish(EventPubSubScope.Global));
            // Keeps the listener managers reachable until every publish has run.
            GC.KeepAlive(listeners);
        }
    }
}
