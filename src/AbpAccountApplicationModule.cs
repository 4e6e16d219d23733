/*
 * Runs after ABP's account module is configured. It adds this assembly's embedded files to the
 * virtual file system, so the JSON under its localization folder can extend AccountResource's
 * texts.
 */
using Volo.Abp.Account.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.VirtualFileSystem;

namespace IxvoLio.Abp.Account;

/// <summary>
/// 账户模块：注册本程序集的嵌入文件（邮件模板、文本）并把文本加入 AccountResource；
/// 服务与设置、模板定义按 ABP 约定注册
/// </summary>
[DependsOn(typeof(Volo.Abp.Account.AbpAccountApplicationModule))]
public class AbpAccountApplicationModule : AbpModule
{
    /// <summary>
    /// 配置服务
    /// </summary>
    /// <param name="context"></param>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpVirtualFileSystemOptions>(options => options.FileSets.AddEmbedded<AbpAccountApplicationModule>());
        // Get finds AccountResource because the DependsOn module adds it first. This call only
        // adds more texts to that resource.
        Configure<AbpLocalizationOptions>(options =>
            options.Resources.Get<AccountResource>().AddVirtualJson("/IxvoLio/Abp/Account/Localization"));
    }
}
