/*
 * Fans one Xamarin.Forms MessagingCenter message out to many subscribers. Subscribe adds each
 * subscriber to a static list. Only the first time a message name is seen, it also registers
 * SharedInstance with MessagingCenter, and that handler calls every stored entry with that name.
 * Unsubscribe only removes the list entry; the MessagingCenter registration for the name stays and
 * serves later subscribers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using System.Linq;


namespace ZendeTo
{
    public class VFMessagingCenter
    {
        static VFMessagingCenter SharedInstance = new VFMessagingCenter();
        static List<VFSubscription> IncomingSubscriptions = new List<VFSubscription>();
        static List<String> OutgoingSubscriptions = new List<string>();

        public static void Subscribe<TSender, TArgs>(
            object subscriber,
            string message,
            Action<object> action)
            where TSender : class
            where TArgs : class
        {
            VFSubscription entry = new VFSubscription(subscriber, message, action);
            IncomingSubscriptions.Add(entry);

            // The forwarding handler uses the first caller's TSender and TArgs. Later calls for
            // the same name only add entries, so their type arguments don't change what is
            // received.
            if (!OutgoingSubscriptions.Contains(message))
            {
                OutgoingSubscriptions.Add(message);
                MessagingCenter.Subscribe<TSender, TArgs>(SharedInstance, message, (sender, arg) =>
                {
                    Logger.Log(LogLevel.Info, "Received VFMessage: " + message);
                    // The list is read at delivery time, so entries added after registration are
                    // also notified, in list order.
                    foreach (var sub in IncomingSubscriptions)
                    {
                        if (sub.Message == message)
                        {
                            Logger.Log(LogLevel.Info, "VMessage Notifying " + sub.Subscriber.ToString());
                            sub.Notify(arg);
                        }
                    }
                });
            }
        }

        public static void Unsubscribe<TSender, TArgs>(
           object subscriber,
           string message)
            where TSender : class
        {
            Logger.Log(LogLevel.Info, "VFMEssage Unsubscribing...");
            VFSubscription subscription = GetSubscription(subscriber, message);
            if (subscription != null)
            {
                IncomingSubscriptions.Remove(subscription);
                Logger.Log(LogLevel.Info, "VFMEssage Unsubscribed " + subscription.Message + "," + subscription.Subscriber.ToString());
                subscription.Subscriber = null;
            }            
        }

        public static VFSubscription GetSubscription(object Subscriber, string message)
        {
            foreach (var sub in IncomingSubscriptions)
            {
                // Subscriber is matched by reference, so the object passed to Subscribe is needed.
                // If it subscribed twice to one message, only the first entry is returned.
                if (sub.Message== message && sub.Subscriber == Subscriber)
                {
                    return sub;
                }
            }
            return null;
        }
    }

    public class VFSubscription
    {
        public object Subscriber;
        public string Message;
        public Type SenderType;
        public Action<object> action;

        public void Notify(object args)
        {
            action(args);
        }

        public VFSubscription(object subscriber, string message, Action<object> act)
        {
            Subscriber = subscriber;
            Message = message;
            action = act;
        }
    }
}
