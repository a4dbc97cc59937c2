/*
 * Writes each logged line to a stream set by Initialize, flushing immediately; before Initialize,
 * Log does nothing.
 */
using System.IO;
namespace OpenTK {
	public static class Logger {
		static StreamWriter logWriter;
		public static void Initialize(StreamWriter logStream) {
			logWriter = logStream;
		}
		
		public static void Log(string text) {
			if (logWriter == null) return;
			logWriter.WriteLine(text);
			// Flushing per line keeps the stream current even if the process stops.
			logWriter.Flush();
		}
	}
}
