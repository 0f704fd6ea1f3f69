/*
 * Declares an object that reloads itself from a path and states its file extension and whether it
 * lives in the content directory.
 */
namespace GameLib {
	public interface IHotLoad {
		void HotReload(string path);
		bool InContentDirectory { get; }
		string FileExtension { get; }
	}
}
