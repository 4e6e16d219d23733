// Stand-in for Volo.Abp.ObjectMapping's IObjectMapper (not served here).
namespace Volo.Abp.ObjectMapping;

public interface IObjectMapper
{
    TDestination Map<TSource, TDestination>(TSource source);
}
