/*
 * Abstract description of a media stream: its pixel size, bandwidth and URL, plus lists of named
 * chunks and other Stream objects that subclasses supply.
 */
using System.Collections.Generic;

namespace RenderHeads.Media.AVProVideo
{
	public abstract class Stream
	{
		public struct Chunk
		{
			public string name;
		}

		public abstract int Width { get; }
		public abstract int Height { get; }
		public abstract int Bandwidth { get; }
		public abstract string URL { get; }
		public abstract List<Chunk> GetAllChunks();
		public abstract List<Chunk> GetChunks();
		public abstract List<Stream> GetAllStreams();
		public abstract List<Stream> GetStreams();
	}
}
