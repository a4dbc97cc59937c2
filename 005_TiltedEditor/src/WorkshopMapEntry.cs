/*
 * Wraps a Steam Workshop published-file details result so that list controls show it as "Title -
 * FileName".
 */
using ManagedSteam.CallbackStructures;

namespace TiltedEditor
{
	class WorkshopMapEntry
	{
		public readonly CloudGetPublishedFileDetailsResult Data;

		public WorkshopMapEntry(CloudGetPublishedFileDetailsResult data)
		{
			this.Data = data;
		}

		public override string ToString()
		{
			return Data.Title + " - " + Data.FileName;
		}
	}
}
