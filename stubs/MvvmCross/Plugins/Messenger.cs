// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            this.Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    /// <summary>
    /// Disposing the token ends its subscription.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action unsubscribe;

        public MvxSubscriptionToken(Guid id, Action unsubscribe)
        {
            this.Id = id;
            this.unsubscribe = unsubscribe;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            System.Threading.Interlocked.Exchange(ref this.unsubscribe, null)?.Invoke();
        }
    }

    /// <summary>
    /// Publish/subscribe by message type. A message reaches the subscribers of its own runtime
    /// type, on the publishing thread, before Publish returns. Subscriptions hold their handlers
    /// strongly, until the token is disposed or passed to Unsubscribe.
    /// </summary>
    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        /// <summary>
        /// There is no separate UI thread here: delivered like Subscribe.
        /// </summary>
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        /// <summary>
        /// Delivered like Subscribe, on the publishing thread.
        /// </summary>
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object gate = new object();
        private readonly Dictionary<Type, Dictionary<Guid, Action<MvxMessage>>> subscriptions = new Dictionary<Type, Dictionary<Guid, Action<MvxMessage>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
            {
                throw new ArgumentNullException(nameof(deliveryAction));
            }

            var id = Guid.NewGuid();
            lock (this.gate)
            {
                if (!this.subscriptions.TryGetValue(typeof(TMessage), out var byId))
                {
                    byId = new Dictionary<Guid, Action<MvxMessage>>();
                    this.subscriptions[typeof(TMessage)] = byId;
                }

                // MvvmCross subscribes weakly by default, so a subscription there lapses once its
                // token is garbage collected. In this stub, delivery goes on even after the
                // subscriber drops its token.
                byId[id] = message => deliveryAction((TMessage)message);
            }

            return new MvxSubscriptionToken(id, () => this.Remove(typeof(TMessage), id));
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return this.Subscribe(deliveryAction);
        }

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            // A slow handler subscribed here holds up Publish, where MvvmCross would hand the
            // delivery to a thread-pool thread and return.
            return this.Subscribe(deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            if (token != null)
            {
                this.Remove(typeof(TMessage), token.Id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            List<Action<MvxMessage>> handlers;
            lock (this.gate)
            {
                if (!this.subscriptions.TryGetValue(message.GetType(), out var byId))
                {
                    return;
                }

                handlers = byId.Values.ToList();
            }

            foreach (var handler in handlers)
            {
                handler(message);
            }
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (this.gate)
            {
                if (this.subscriptions.TryGetValue(messageType, out var byId))
                {
                    byId.Remove(id);
                }
            }
        }
    }
}
