// Stand-in for Volo.Abp.ObjectMapping's DefaultObjectMapper (not served here): copies the readable
// properties of the source to the writable destination properties of the same name and type.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.ObjectMapping;

public class DefaultObjectMapper : IObjectMapper, ITransientDependency
{
    public TDestination Map<TSource, TDestination>(TSource source)
    {
        var destination = Activator.CreateInstance<TDestination>();
        foreach (var target in typeof(TDestination).GetProperties().Where(p => p.CanWrite))
        {
            var property = typeof(TSource).GetProperty(target.Name);
            if (property != null && target.PropertyType.IsAssignableFrom(property.PropertyType))
            {
                target.SetValue(destination, property.GetValue(source));
            }
        }
        return destination;
    }
}
