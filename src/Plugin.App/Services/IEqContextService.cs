using Plugin.App.Models.ElectronicQueue;

namespace Plugin.App.Services;

/// <summary>
/// Контекст электронной очереди этой кассы
/// </summary>
public interface IEqContextService
{
    ElectronicQueueDynamicContext DynamicContext { get; }

    /// <summary>Новый контекст при каждом изменении очереди.</summary>
    IObservable<ElectronicQueueDynamicContext> DynamicContextChanged { get; }

    /// <summary>Повторно отдаёт текущий контекст подписчикам.</summary>
    void ForceNotify();
}
