namespace Dorradex.Managers {
	public delegate void EventHandler<EventType>(EventType eventData) where EventType : Event;

	public interface IEventBus {
		void Publish<EventType>(EventType eventData) where EventType : Event;

		void Subscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event;

		void Unsubscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event;
	}
}
