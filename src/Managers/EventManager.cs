/*
 * Routes events between publishers and subscribers by type. Handlers are kept in lists keyed by
 * the generic type argument named at each call, so a handler is reached only by a Publish call
 * that names the exact type it subscribed with. Publish copies the matching handlers and yields
 * before calling them, so they run after the publisher's code has moved on. Event stamps each
 * instance with its UTC creation time. EventBusLogger passes every call straight through to the
 * bus it wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorradex.Managers {
	public class EventManager : MonoBehaviour, IEventBus {
		#region Variables
		private readonly Dictionary<Type, List<Delegate>> eventHandlers;
		
		public static EventManager Instance;
		#endregion

		#region Basic
		private void Awake () {
			if (Instance != null && Instance != this) {
				Destroy(gameObject);
				return;
			} else {
				Instance = this;
			}
		}

		/// <summary>
		/// Builds the dictionary in the constructor, so subscriptions work even before Awake runs.
		/// </summary>
		public EventManager () {
			eventHandlers = new Dictionary<Type, List<Delegate>>();
		}
		#endregion

		/// <summary>
		/// Because the method is async void, callers can't await it or catch exceptions thrown by
		/// handlers. The handler list is copied before the yield, so subscribing or unsubscribing
		/// during the yield doesn't change who receives this event. Entries whose delegate type
		/// doesn't match become null and are skipped.
		/// </summary>
		public async void Publish<EventType>(EventType eventData) where EventType : Event {
			if (eventData == null) return;
			if (!eventHandlers.ContainsKey(typeof(EventType))) {
				return;
			}
			else {
				List<EventHandler<EventType>> handlers = eventHandlers[typeof(EventType)].Select(item => item as EventHandler<EventType>).ToList();

				if (handlers == null || handlers.Count == 0) return;

				await Task.Yield();

				foreach (EventHandler<EventType> handler in handlers) {
					handler?.Invoke(eventData);
				}
			}
		}

		public void Subscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event {
			if (!eventHandlers.ContainsKey(typeof(EventType))) {
				eventHandlers[typeof(EventType)] = new List<Delegate>();
			}
			
			List<Delegate> handlers = eventHandlers[typeof(EventType)];
			
			// Duplicate subscriptions are ignored, so a handler runs once per publish. Two
			// delegates count as equal when they share a method and target.
			if (!handlers.Contains(eventHandler)) {
				handlers.Add(eventHandler);
			}
		}

		public void Unsubscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event {
			if (!eventHandlers.ContainsKey(typeof(EventType))) return;
			
			List<Delegate> handlers = eventHandlers[typeof(EventType)];
			
			if (handlers.Contains(eventHandler)) {
				handlers.Remove(eventHandler);
			}
			
			// An emptied list is removed, so Publish returns early for event types with no
			// subscribers.
			if (handlers.Count == 0) {
				eventHandlers.Remove(typeof(EventType));
			}
		}
	}
	
	public abstract class Event {
		public DateTime PublishingTime { get; }
		
		protected Event () {
			// The timestamp records when the event was constructed, not when its handlers run.
			PublishingTime = DateTime.UtcNow;
		}
	}
	
	public class EventBusLogger : IEventBus {
		private readonly IEventBus eventBus;

		public EventBusLogger (IEventBus eventBus) {
			this.eventBus = eventBus;
		}

		public void Publish<EventType>(EventType eventData) where EventType : Event {
			eventBus.Publish(eventData);
		}

		public void Subscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event {
			eventBus.Subscribe(eventHandler);
		}

		public void Unsubscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event {
			eventBus.Unsubscribe(eventHandler);
		}
	}
}
