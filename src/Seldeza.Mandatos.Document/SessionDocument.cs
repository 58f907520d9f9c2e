/*
 * Models one numbered document as five fixed slots (SessionNet, Local, three versions), with
 * DocumentItemTypes as the bit set of slots present. Construction reads the static DocumentPath:
 * the plain numbered file fills Local, and up to three underscore-suffixed files of the same
 * extension fill the version slots through AddVersion. Version1 holds the most recently added
 * version; AddVersion shifts older dates down and RemoveVersion shifts them back up. Every
 * mutating method ends in ComputeNewest, which walks the enumerator and marks the present slot
 * with the latest date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Seldeza.Mandatos.Document
{
	/// <summary>
	/// Each member is its own bit, so one value keys a single slot while their combination records
	/// which slots are present.
	/// </summary>
	[Flags]
	public enum DocumentItemType
	{
		SessionNet = 1,
		Local = 2,
		Version1 = 4,
		Version2 = 8,
		Version3 = 16
	};

	public class SessionDocument : IEnumerable<DocumentItem>
	{
		/// <summary>
		/// Holds all five slots once constructed; presence is tracked by DocumentItemTypes bits,
		/// not by dictionary membership.
		/// </summary>
		private readonly Dictionary<DocumentItemType, DocumentItem> _documentItems = new Dictionary<DocumentItemType, DocumentItem>();

		/// <summary>
		/// Number and Extension are set first because InitializeDocumentItems builds file names
		/// from them; DocumentPath must already be set.
		/// </summary>
		public SessionDocument(DocumentItemType documentItemType, DateTime creationDate, int number, string title, string extension)
		{
			Number = number;
			Title = title;
			Extension = extension;
			InitializeDocumentItems(documentItemType, creationDate);
		}

		public static string DocumentPath { get; set; }

		public bool CanAddVersion
		{
			// False once all three version slots are taken; AddVersion then throws.
			get { return (DocumentItemType.Version3 != (DocumentItemTypes & DocumentItemType.Version3)); }
		}

		public DocumentItemType DocumentItemTypes { get; private set; }

		public string Extension { get; set; }

		public DateTime? LocalCreationDate
		{
			get { return _documentItems[DocumentItemType.Local].CreationDate; }
		}

		public DocumentItemType NewestDocument { get; private set; }

		public int Number { get; private set; }

		public DateTime? SessionNetCreationDate
		{
			get { return _documentItems[DocumentItemType.SessionNet].CreationDate; }
			set
			{
				_documentItems[DocumentItemType.SessionNet].CreationDate = value;
				// The slot is marked present even when the value is null.
				DocumentItemTypes |= DocumentItemType.SessionNet;
			}
		}

		public string Title { get; set; }

		public DateTime? Version1CreationDate
		{
			get { return _documentItems[DocumentItemType.Version1].CreationDate; }
			private set
			{
				_documentItems[DocumentItemType.Version1].CreationDate = value;

				// True only when both dates exist and the SessionNet date is later; a null on
				// either side makes the lifted comparison false.
				_documentItems[DocumentItemType.Version1].Actual =
				  _documentItems[DocumentItemType.SessionNet].CreationDate > _documentItems[DocumentItemType.Version1].CreationDate;
			}
		}

		public DateTime? Version2CreationDate
		{
			get { return _documentItems[DocumentItemType.Version2].CreationDate; }
			private set { _documentItems[DocumentItemType.Version2].CreationDate = value; }
		}

		public DateTime? Version3CreationDate
		{
			get { return _documentItems[DocumentItemType.Version3].CreationDate; }
			private set { _documentItems[DocumentItemType.Version3].CreationDate = value; }
		}

		public static string GetFilePath(int documentNumber, string extension)
		{
			// Number 42 with pdf gives DocumentPath combined with 00000042.pdf.
			return Path.Combine(DocumentPath, string.Format("{0:0000000#}.{1}", documentNumber, extension));
		}

		public static string GetMetaDataFileName(int donr)
		{
			return string.Format("{0:0000000#}.xml", donr);
		}


		/// <summary>
		/// Yields present slots in the fixed order SessionNet, Local, Version1, Version2, Version3;
		/// ComputeNewest relies on this order for ties.
		/// </summary>
		public IEnumerator<DocumentItem> GetEnumerator()
		{
			if (DocumentItemType.SessionNet == (DocumentItemTypes & DocumentItemType.SessionNet))
			{
				// && binds tighter than ||, so SessionNet is yielded when Local is absent or not
				// Actual.
				if ((DocumentItemType.Local == (DocumentItemTypes & DocumentItemType.Local)) && (!_documentItems[DocumentItemType.Local].Actual) || (DocumentItemType.Local != (DocumentItemTypes & DocumentItemType.Local)))
				{
					yield return _documentItems[DocumentItemType.SessionNet];
				}
			}

			if (DocumentItemType.Local == (DocumentItemTypes & DocumentItemType.Local))
			{
				yield return _documentItems[DocumentItemType.Local];
			}

			if (DocumentItemType.Version1 == (DocumentItemTypes & DocumentItemType.Version1))
			{
				yield return _documentItems[DocumentItemType.Version1];
			}

			if (DocumentItemType.Version2 == (DocumentItemTypes & DocumentItemType.Version2))
			{
				yield return _documentItems[DocumentItemType.Version2];
			}

			if (DocumentItemType.Version3 == (DocumentItemTypes & DocumentItemType.Version3))
			{
				yield return _documentItems[DocumentItemType.Version3];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Fills the first empty version slot; when Version1 is taken, existing dates move down one
		/// slot so Version1 gets the new date.
		/// </summary>
		public void AddVersion(DateTime? creationDate)
		{
			if (DocumentItemType.Version1 != (DocumentItemTypes & DocumentItemType.Version1))
			{
				DocumentItemTypes |= DocumentItemType.Version1;
				Version1CreationDate = creationDate;
			}
			else if (DocumentItemType.Version2 != (DocumentItemTypes & DocumentItemType.Version2))
			{
				// The new date may not be older than Version1; a null on either side compares
				// false and passes.
				if (Version1CreationDate > creationDate)
				{
					throw new InvalidOperationException("Version älter als vorhandene");
				}

				DocumentItemTypes |= DocumentItemType.Version2;
				// Copy down before overwriting Version1, or its date is lost. Example: Version1 at
				// T1, adding T2 gives Version2 T1, Version1 T2.
				Version2CreationDate = Version1CreationDate;
				Version1CreationDate = creationDate;
			}
			else if (DocumentItemType.Version3 != (DocumentItemTypes & DocumentItemType.Version3))
			{
				if (Version1CreationDate > creationDate)
				{
					throw new InvalidOperationException("Version älter als vorhandene");
				}

				DocumentItemTypes |= DocumentItemType.Version3;
				Version3CreationDate = Version2CreationDate;
				Version2CreationDate = Version1CreationDate;
				Version1CreationDate = creationDate;
			}
			else
			{
				throw new InvalidOperationException("Maximale Anzahl Version erreicht. Es kann keine neue Version hinzugefügt werden.");
			}

			ComputeNewest();
		}

		/// <summary>
		/// Moves the dates of lower slots up over the removed one, then clears the highest occupied
		/// bit, keeping versions packed from Version1.
		/// </summary>
		public void RemoveVersion(DocumentItemType version)
		{
			switch (version)
			{
				case DocumentItemType.Version1:
					// Example: Version1..3 at T3, T2, T1; removing Version1 leaves T2, T1 and
					// clears Version3.
					Version1CreationDate = Version2CreationDate;
					Version2CreationDate = Version3CreationDate;
					if (DocumentItemType.Version3 == (DocumentItemTypes & DocumentItemType.Version3))
					{
						DocumentItemTypes &= ~DocumentItemType.Version3;
						Version3CreationDate = null;
					}
					else if (DocumentItemType.Version2 == (DocumentItemTypes & DocumentItemType.Version2))
					{
						DocumentItemTypes &= ~DocumentItemType.Version2;
						Version2CreationDate = null;
					}
					else if (DocumentItemType.Version1 == (DocumentItemTypes & DocumentItemType.Version1))
					{
						DocumentItemTypes &= ~DocumentItemType.Version1;
						Version1CreationDate = null;
					}
					else
					{
						throw new InvalidOperationException("Version1 ist nicht vorhanden");
					}
					break;
				case DocumentItemType.Version2:
					Version2CreationDate = Version3CreationDate;
					if (DocumentItemType.Version3 == (DocumentItemTypes & DocumentItemType.Version3))
					{
						DocumentItemTypes &= ~DocumentItemType.Version3;
						Version3CreationDate = null;
					}
					else if (DocumentItemType.Version2 == (DocumentItemTypes & DocumentItemType.Version2))
					{
						DocumentItemTypes &= ~DocumentItemType.Version2;
						Version2CreationDate = null;
					}
					else
					{
						throw new InvalidOperationException("Version2 ist nicht vorhanden");
					}
					break;
				case DocumentItemType.Version3:
					if (DocumentItemType.Version3 == (DocumentItemTypes & DocumentItemType.Version3))
					{
						DocumentItemTypes &= ~DocumentItemType.Version3;
						Version3CreationDate = null;
					}
					else
					{
						throw new InvalidOperationException("Version3 ist nicht vorhanden");
					}
					break;
				// SessionNet, Local and combined values are rejected.
				default:
					throw new ArgumentException("Parameter 'version' ungültig");
			}

			ComputeNewest();
		}

		/// <summary>
		/// A date marks the local file present; null resets the slot and clears its bit.
		/// </summary>
		public void SetLocal(DateTime? createDate)
		{
			if (createDate != null)
			{
				_documentItems[DocumentItemType.Local].CreationDate = createDate;
				DocumentItemTypes |= DocumentItemType.Local;
			}
			else
			{
				_documentItems[DocumentItemType.Local].Reset();
				DocumentItemTypes &= ~DocumentItemType.Local;
			}

			ComputeNewest();
		}

		private void ComputeNewest()
		{
			_documentItems[DocumentItemType.SessionNet].Newest = false;
			_documentItems[DocumentItemType.Local].Newest = false;
			_documentItems[DocumentItemType.Version1].Newest = false;
			_documentItems[DocumentItemType.Version2].Newest = false;
			_documentItems[DocumentItemType.Version3].Newest = false;

			// new DateTime() is DateTime.MinValue, so any real date beats it; with no dated slot,
			// SessionNet is marked by default.
			var maxDate = new DateTime();
			var item = _documentItems[DocumentItemType.SessionNet];
			foreach (var documentItem in this)
			{
				if (documentItem.CreationDate != null)
				{
					// Strict comparison: on equal dates the slot that comes first in enumeration
					// order keeps the mark.
					if (documentItem.CreationDate > maxDate)
					{
						maxDate = documentItem.CreationDate.Value;
						item = documentItem;
					}
				}
			}

			item.Newest = true;
			NewestDocument = item.ItemType;
		}

		private void InitializeDocumentItems(DocumentItemType documentItemType, DateTime creationDate)
		{
			// Added first because the SessionNet date setter just below reads this entry.
			_documentItems.Add(DocumentItemType.SessionNet, new DocumentItem(DocumentItemType.SessionNet));
			if (documentItemType == DocumentItemType.SessionNet)
			{
				SessionNetCreationDate = creationDate;
				documentItemType |= DocumentItemType.SessionNet;
			}

			// All slots must exist before SetLocal or AddVersion run, since ComputeNewest indexes
			// all five.
			_documentItems.Add(DocumentItemType.Local, new DocumentItem(DocumentItemType.Local));
			_documentItems.Add(DocumentItemType.Version1, new DocumentItem(DocumentItemType.Version1));
			_documentItems.Add(DocumentItemType.Version2, new DocumentItem(DocumentItemType.Version2));
			_documentItems.Add(DocumentItemType.Version3, new DocumentItem(DocumentItemType.Version3));
			if (documentItemType == DocumentItemType.Local)
			{
				SetLocal(creationDate);
			}
			else
			{
				// An existing plain numbered file still fills Local with its file creation time.
				var path = GetFilePath(Number, Extension);
				var info = new FileInfo(path);
				if (info.Exists)
				{
					SetLocal(info.CreationTime);
				}
			}

			// Number 42 with pdf gives 00000042_*.pdf, so only same-extension versions count.
			var pattern = string.Format(@"{0:0000000#}_*.{1}", Number, Extension);
			var files = Directory.GetFiles(DocumentPath, pattern);
			// AddVersion throws when a file is older than the current Version1, so name order must
			// match creation order.
			Array.Sort(files);
			var counter = 0;
			foreach (var file in files)
			{
				var info = new FileInfo(file);
				AddVersion(info.CreationTime);
				counter++;
				// A fourth AddVersion would throw.
				if (counter == 3)
				{
					break;
				}
			}

			ComputeNewest();
		}
	}
}
