using LazyCache;
using Resto.Front.Api;

namespace Plugin.App.Helpers;

public static class TerminalHelper
{
    private const string IsMainTerminalCacheKey = "TerminalHelper.IsMainTerminal";

    /// <summary>
    /// Главная ли эта касса в своей группе; ответ хоста хранится в кэше минуту
    /// </summary>
    public static bool IsMainTerminal(IOperationService operationService, IAppCache appCache)
    {
        return appCache.GetOrAdd(IsMainTerminalCacheKey, operationService.IsHostTerminalMain, DateTimeOffset.Now.AddMinutes(1));
    }
}
