/*
 * Settings store contract: load with ReadConfigurations, then read or write values by string key.
 */
namespace Util.Configuration.Interface
{
	public interface IConfigSettings
	{
		void ReadConfigurations();

		object GetValue(string key);

		object this[string key] { get; set; }

		bool IsSandbox();
	}
}
