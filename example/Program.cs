// The host's part: starts the module, then reads one call a line from standard input,
// `<Interface>.<Method> <JSON>` (the JSON is the one argument, or an array of the arguments), and
// prints the result as JSON, or the error's message. The stand-ins log each SMS, e-mail and event.
using System.Reflection;
using System.Text.Json;
using IxvoLio.Abp.Account;
using IxvoLio.Abp.Account.Emailing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;

var services = new Dictionary<string, Type>
{
    [nameof(IAccountAppService)] = typeof(IAccountAppService),
    [nameof(IAccountEmailer)] = typeof(IAccountEmailer)
};
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

using var application = await AbpApplicationFactory.CreateAsync<AbpAccountApplicationModule>(options =>
{
    options.Configuration.BasePath = AppContext.BaseDirectory;
    options.Services.AddLogging(logging => logging.AddSimpleConsole(console => console.SingleLine = true));
});
await application.InitializeAsync();

while (Console.ReadLine() is { } line)
{
    if (string.IsNullOrWhiteSpace(line))
    {
        continue;
    }
    var call = line.Trim().Split(' ', 2);
    var name = call[0].Split('.', 2);
    try
    {
        var serviceType = services.GetValueOrDefault(name[0]) ?? throw new ArgumentException("No service " + name[0]);
        var method = serviceType.GetMethod(name.Length > 1 ? name[1] : "") ?? throw new ArgumentException("No method " + call[0]);
        var parameters = method.GetParameters();
        var input = JsonDocument.Parse(call.Length > 1 ? call[1] : "[]").RootElement;
        var arguments = parameters.Length == 1
            ? [input.Deserialize(parameters[0].ParameterType, json)]
            : parameters.Select((parameter, i) => input[i].Deserialize(parameter.ParameterType, json)).ToArray();
        using var scope = application.ServiceProvider.CreateScope();
        var task = (Task)method.Invoke(scope.ServiceProvider.GetRequiredService(serviceType), arguments)!;
        await task;
        var result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result")!.GetValue(task) : null;
        Console.WriteLine(JsonSerializer.Serialize(result, json));
    }
    catch (Exception exception)
    {
        Console.WriteLine("error: " + (exception is TargetInvocationException { InnerException: { } inner } ? inner : exception).Message);
    }
}

await application.ShutdownAsync();
