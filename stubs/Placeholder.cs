namespace Prism.Events { public interface IEventAggregator { } }
