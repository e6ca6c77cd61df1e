/*
 * Translation contract with a concurrent string-to-string dictionary, an async Initialize and a
 * read-only key indexer.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace MiteRia.Resources.Interface
{
	public interface ITranslationModel
	{
		ConcurrentDictionary<string, string> TranslationDictionary { get; set; }

		Task Initialize();

		string this[string key] { get; }
	}
}
