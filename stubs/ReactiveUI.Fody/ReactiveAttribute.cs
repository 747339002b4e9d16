// Stand-in for ReactiveUI.Fody's [Reactive] attribute. ReactiveUI.Fody is not served, so nothing weaves
// change notifications into the marked properties: the attribute alone.
namespace ReactiveUI.Fody.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ReactiveAttribute : Attribute
{
}
