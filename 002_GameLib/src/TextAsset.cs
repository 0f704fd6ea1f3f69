/*
 * Loads a text file as an array of lines and, on hot reload, reads the whole file again from the
 * asset's own stored path.
 */
using System.IO;

namespace GameLib
{
	public class TextAsset : IAsset, IHotLoad
	{
		public string[] Lines;
		
		private string _extension;
		
		public TextAsset(string path) : base(path)
		{
			_extension = System.IO.Path.GetExtension(path);
		}
		
		public void HotReload(string path)
		{
			_Load(null);
		}
		
		public override bool _Load(OLoad load)
		{
			Lines = File.ReadAllLines(this.Path);
			return true;
		}

		public bool InContentDirectory {
			get { return false; }
		}

		public string FileExtension {
			get { return _extension; }
		}

		public override bool SafeForParallel {
			get { return true; }
		}
	}
}
