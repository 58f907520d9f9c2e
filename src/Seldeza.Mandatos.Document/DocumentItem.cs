/*
 * Holds one slot of a SessionDocument: its type, creation date and the Actual and Newest flags
 * that SessionDocument sets.
 */
using System;

namespace Seldeza.Mandatos.Document
{
	public class DocumentItem
	{
		/// <summary>
		/// Bit values that GetDocumentStatus adds together; the last three names alias the first
		/// three bits.
		/// </summary>
		public enum State
		{
			Undefined = 0x00    ,
			NotFound = 0x01     ,
			ExistsLocal = 0x02  ,
			HasVersions = 0x04  ,
			OldVersion = 0x08   ,
			OldLocal = 0x10,
			DocumentNeedsDownload = NotFound,
			DocumentIsStored = ExistsLocal,
			VersionIsStored = HasVersions
		};

		public DocumentItem(DocumentItemType itemType)
		{
			ItemType = itemType;
		}

		public bool Actual { get; set; }

		public DateTime? CreationDate { get; set; }

		public DocumentItemType ItemType { get; set; }

		public bool Newest { get; set; }

		/// <summary>
		/// Newest is left unchanged.
		/// </summary>
		internal void Reset()
		{
			Actual = false;
			CreationDate = null;
		}
	}
}
