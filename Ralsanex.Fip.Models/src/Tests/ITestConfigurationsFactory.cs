/*
 * Declares lookup of test configurations, either one typed subset or all of them together.
 */
namespace Ralsanex.Fip.Models.Tests
{
	public interface ITestConfigurationsFactory
	{
		TConfiguration GetConfiguration<TConfiguration>() where TConfiguration : TestConfigurationsBase;
		TestConfigurationsBase GetAllTestConfigurations();
	}
}
