/*
 * Copies one contact from a source device's contact manager to a destination device's, either
 * folding it into a matching existing contact or creating a new one. The constructor fixes a
 * display name; Transfer then looks for a match through FindSameContact, applies group membership,
 * and runs either the Merge* methods (add only what the destination lacks, relabel what matches)
 * or the TransferRowTo* methods (copy each list as is). Property labels are moved between devices
 * by resolving each label on the source and looking it up again on the destination. When the
 * destination supports sync, the edited contact is saved either as a progress-reporting task kept
 * in curTask or executed at once.
 */
using System;
using System.ComponentModel;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
	/// <summary>
	/// Transfer task for a single IContact; the base class receives TransferContentType.Contacts,
	/// and this class supplies the contact-specific matching, merging and saving.
	/// </summary>
	public class ContactItemTransferTask : ContentItemTransferTask
	{
		#region constructor and destructor
		/// <summary>
		/// Remembers the source contact for Transfer and picks the task Name shown for it.
		/// </summary>
		public ContactItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice,
			IContact sourceItem, TransferOptions options)
			: base(sourceDevice, destDevice, sourceItem, TransferContentType.Contacts, options)
		{
			sContact = sourceItem;
			// The name falls back in order: FullName, then the first phone number, then the first
			// email. For example, a contact with no name and numbers ["555 0101", "555 0202"] gets
			// Name "555 0101". If all three are missing, Name stays the empty or null FullName.
			string name = sourceItem.FullName;
			if (string.IsNullOrEmpty(name))
			{
				if (sourceItem.PhoneNumbers.Count > 0)
				{
					name = sourceItem.PhoneNumbers[0].Value;
				}
				else if (sourceItem.Emails.Count > 0)
				{
					name = sourceItem.Emails[0].Value;
				}
			}
			Name = name;
		}
		#endregion constructor and destructor

		#region methods

		/// <summary>
		/// Writes sContact into the destination and returns whether the save succeeded; it returns
		/// true when no synchronous save ran. With inTransaction true, the save task is left in
		/// curTask and its progress is forwarded, so the caller owns running it.
		/// </summary>
		internal bool Transfer(bool inTransaction, ContactsTransferArgs transferArgs)
		{
			this.StartWorking();
			// The capability flags and the transfer arguments must be stored before matching and
			// merging, because FindSameContact, MergeNote, MergeNickName and ProcessContactGroup
			// all read these fields.
			this.destCapacitabibities = destDevice.ContactManager.Capacitabibities;
			this.transferArgs = transferArgs;
			bool retValue = true;

			Step = ContentItemTransferStep.Start;

			//获取完整的联系人列表
			IContactList tContactData = destDevice.ContactManager.Contacts;
			// The sync methods are read once from the destination list; the Sync bit later decides
			// whether the contact is saved here at all.
			MobileSyncMethods tSyncMethod = tContactData.SupportSyncMethods;
			//返回值取第一个相同的联系人
			IContact tContact;
			//查询是否是相同的联系人
			if (FindSameContact(sContact, tContactData, out tContact))
			{
				// sourceName is not used below; destName is captured before the merge so the trace
				// message shows the destination contact's name as it was before editing.
				string sourceName = sContact.FullName;
				string destName = tContact.FullName;
				// Group changes and all merged values are made inside one BeginEdit/EndEdit pair,
				// so the destination contact is edited as a single change.
				tContact.BeginEdit();
				ProcessContactGroup(sContact, tContact);
				
				MergeContacts(tContact, sContact);
				
				tContact.EndEdit();
				
				// The shared arguments count every source contact that was merged into an existing
				// one.
				transferArgs.IncDuplicatedCount();
				Loger.Trace(string.Format("Found a same contact '{0}'", StringUtils.TrimLength(destName, 50, true)));
			}
			else
			{
				// A new destination contact starts from the three name parts; everything else,
				// including account and picture, is filled in by the calls that follow.
				tContact = tContactData.Add(sContact.GivenName, sContact.MiddleName, sContact.FamilyName);
				// Groups are assigned before the fields are copied, in the same order as on the
				// merge path.
				ProcessContactGroup(sContact, tContact);
				
				TransferRowToContact(sContact, tContact);
				TransferRowToPhoneNumbers(sContact.PhoneNumbers, tContact);
				TransferRowToAddress(sContact.Addresses, tContact);
				TransferRowToOrg(sContact.Organizations, tContact);
				TransferRowToIM(sContact.IMAddresses, tContact);
				TransferRowToEmails(sContact.Emails, tContact);
				TransferRowToWeb(sContact.Websites, tContact);
				TransferRowToDate(sContact.Dates, tContact);
				TransferRowToNickName(sContact.NickNames, tContact);
				TransferRowToNotes(sContact.Notes, tContact);
				TransferRowToSip(sContact.Sips, tContact);
				// Maiden name, social profiles and related names exist only on IContact2, so they
				// are copied only when both sides implement it; otherwise they are silently left
				// out.
				IContact2 sContact2 = sContact as IContact2;
				IContact2 tContact2 = tContact as IContact2;
				if (sContact2 != null && tContact2 != null)
				{
					tContact2.MaidenName = sContact2.MaidenName;
					TransferRowToSocialProfiles(sContact2.SocialProfiles, tContact2);
					TransferRowToRelatedNames(sContact2.RelatedNames, tContact2);
				}
			}

			// Without the Sync capability nothing is saved by this method, and retValue stays
			// true.
			if ((tSyncMethod & MobileSyncMethods.Sync) == MobileSyncMethods.Sync)
			{
				// A contact whose state is still Regular has no pending change, so instead of
				// saving, the completion handler is called directly with Success and NoAction so
				// that the usual completion path still runs.
				if (((IMobileDataItem)tContact).ItemState != DataItemState.Regular)
				{
					// Save may return null, in which case neither the progress hook nor
					// ExecuteTask runs and retValue stays true.
					curTask = ((IMobileItemSync)tContact).Save(OnSaveCompleted, null);
					if (curTask != null)
					{
						if (inTransaction)
						{
							curTask.ProgressChanged += OnProgress;
						}
						else
						{
							// Outside a transaction the task is run to completion here with a
							// weight of 1, and curTask is cleared so that later code does not see
							// a finished task.
							retValue = ExecuteTask(curTask, 1d);
							curTask = null;
						}
					}
				}
				else
				{
					OnSaveCompleted(curTask, new SyncItemCompletedEventArgs(null, tContact, SyncResult.Success, 0, string.Empty, SyncItemAction.NoAction));
				}
			}
			return retValue;
		}

		/// <summary>
		/// Forwards save-task progress into the base class's step progress; it is attached only on
		/// the transaction path.
		/// </summary>
		private void OnProgress(object sender, ProgressChangedEventArgs e)
		{
			ReportStepProgress(e);
		}

		/// <summary>
		/// Merges each property family from srcContact into destContact. Lists are merged before
		/// MergeName, so the scalar name fields are applied last.
		/// </summary>
		private void MergeContacts(IContact destContact, IContact srcContact)
		{
			MergePhoneNumber(srcContact, destContact);
			MergeEmail(srcContact, destContact);
			MergeIM(srcContact, destContact);
			MergeDate(srcContact, destContact);
			MergeAddress(srcContact, destContact);
			MergeOrganization(srcContact, destContact);
			MergeWebSite(srcContact, destContact);
			MergeSip(srcContact, destContact);
			MergeNote(srcContact, destContact);
			MergePicture(srcContact, destContact);
			MergeNickName(srcContact, destContact);
			MergeName(srcContact, destContact);
			// The IContact2 check reads the sContact field rather than the srcContact parameter;
			// on the only call path both refer to the same source contact.
			IContact2 contact = sContact as IContact2;
			IContact2 destContact2 = destContact as IContact2;
			if (contact != null && destContact2 != null)
			{
				destContact2.MaidenName = contact.MaidenName;
				MergeRelatedNames(contact, destContact2);
				MergeSocialProfiles(contact, destContact2);
			}
		}

		/// <summary>
		/// Copies the scalar fields of a matched contact. Create time, modified time and Favorited
		/// are always overwritten; every other field is copied only when the source value is
		/// non-empty, so an empty source never clears a destination value. Given and family names
		/// are not touched.
		/// </summary>
		private void MergeName(IContact srcContact, IContact destContact)
		{
			destContact.CreateTime = srcContact.CreateTime;
			destContact.ModifiedTime = srcContact.ModifiedTime;
			if (!string.IsNullOrEmpty(srcContact.FamilyPronunciation))
			{
				destContact.FamilyPronunciation = srcContact.FamilyPronunciation;
			}
			destContact.Favorited = srcContact.Favorited;
			if (!string.IsNullOrEmpty(srcContact.GivenPronunciation))
			{
				destContact.GivenPronunciation = srcContact.GivenPronunciation;
			}
			if (!string.IsNullOrEmpty(srcContact.MiddlePronunciation))
			{
				destContact.MiddlePronunciation = srcContact.MiddlePronunciation;
			}
			if (!string.IsNullOrEmpty(srcContact.MiddleName))
			{
				destContact.MiddleName = srcContact.MiddleName;
			}
			if (!string.IsNullOrEmpty(srcContact.RingTone))
			{
				destContact.RingTone = srcContact.RingTone;
			}
			if (!string.IsNullOrEmpty(srcContact.Suffix))
			{
				destContact.Suffix = srcContact.Suffix;
			}
			if (!string.IsNullOrEmpty(srcContact.Prefix))
			{
				destContact.Prefix = srcContact.Prefix;
			}
		}

		/// <summary>
		/// Returns true if any entry equals value, ignoring case under the current culture; an
		/// empty list gives false.
		/// </summary>
		private bool PropExists(IContactStringPropertyList list, string value)
		{
			foreach (IContactStringProperty str in list)
			{
				if (string.Equals(str.Value, value, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks at the first entry only. It sets prop to that entry and returns whether the
		/// entry's value is non-empty and ends with note. With an empty list, prop stays null and
		/// the result is false.
		/// </summary>
		private bool FindProp(IContactStringPropertyList list, string note, out IContactStringProperty prop)
		{
			prop = null;
			foreach (IContactStringProperty str in list)
			{
				string propValue = str.Value;
				prop = str;
				return (!string.IsNullOrEmpty(propValue) && propValue.EndsWith(note));
			}
			return false;
		}

		/// <summary>
		/// Adds the source's non-deleted, non-empty nicknames to destContact.
		/// </summary>
		private void MergeNickName(IContact srcContact, IContact destContact)
		{
			foreach (IContactStringProperty str in srcContact.NickNames)
			{
				if ((((IMobileDataItem)str).ItemState != DataItemState.Deleted) && !string.IsNullOrEmpty(str.Value))
				{
					// When the destination supports separate nicknames, each distinct value
					// becomes its own entry, with duplicates judged case-insensitively by
					// PropExists.
					if ((destCapacitabibities & ContactCapacitabilities.NickName) == ContactCapacitabilities.NickName)
					{
						if (!PropExists(destContact.NickNames, str.Value))
						{
							destContact.NickNames.Add(str.Value);
						}
					}
					else
					{
						// Without that capability, values are folded into the first existing entry
						// with a newline. For example, an existing "Bob" plus a source "Bobby"
						// becomes "Bob\r\nBobby" on Windows. Nothing is appended if that entry
						// already ends with the value, and a new entry is created only when the
						// list is empty.
						IContactStringProperty prop;
						if (!FindProp(destContact.NickNames, str.Value, out prop))
						{
							if (prop != null)
							{
								((IMobileDataItem)prop).BeginEdit();
								prop.Value += Environment.NewLine + str.Value;
								((IMobileDataItem)prop).EndEdit();
							}
							else
							{
								destContact.NickNames.Add(str.Value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A non-empty picture reference from the source always replaces the destination's, but
		/// picture bytes are copied only when the destination has none, so existing image data is
		/// kept.
		/// </summary>
		private void MergePicture(IContact srcContact, IContact destContact)
		{
			if (!string.IsNullOrEmpty(srcContact.Picture))
			{
				destContact.Picture = srcContact.Picture;
			}
			if ((srcContact.PictureData != null) && (srcContact.PictureData.Length != 0))
			{
				if ((destContact.PictureData == null) || (destContact.PictureData.Length == 0))
				{
					destContact.PictureData = srcContact.PictureData;
				}
			}
		}

		/// <summary>
		/// For each non-deleted phone number with a value, finds a destination number that is equal
		/// once spaces and hyphens are removed. For example, "555-12 34" matches "5551234". On a
		/// match, only the label is changed when it differs; otherwise the number is added with its
		/// original formatting and the converted label.
		/// </summary>
		private void MergePhoneNumber(IContact srcContact, IContact destContact)
		{
			foreach (IContactNormalProperty conactProperty in srcContact.PhoneNumbers)
			{
				if (((IMobileDataItem)conactProperty).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					// The label is converted before the empty-value check, so it is computed even
					// for entries that are then skipped.
					string labelID = ConvertLabel(sourceDevice, conactProperty.Name, destDevice, PropertyLabelType.TelePhone);
					if (!string.IsNullOrEmpty(conactProperty.Value))
					{
						string conactPropertyValue = StringUtils.SafeReplace(conactProperty.Value, new string[] { " ", "-" }, string.Empty);
						foreach (IContactNormalProperty destProperty in destContact.PhoneNumbers)
						{
							string destPropertyValue = StringUtils.SafeReplace(destProperty.Value, new string[] { " ", "-" }, string.Empty);
							if (TransferUtils.SameText(conactPropertyValue, destPropertyValue))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									// Stops at the first matching number, so later duplicates in
									// the destination are never relabelled.
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.PhoneNumbers.Add(labelID, conactProperty.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same matching as MergePhoneNumber, applied to SIP addresses: values are compared after
		/// removing spaces and hyphens, matches are relabelled, and other values are added.
		/// </summary>
		private void MergeSip(IContact srcContact, IContact destContact)
		{
			foreach (IContactNormalProperty conactProperty in srcContact.Sips)
			{
				if (((IMobileDataItem)conactProperty).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, conactProperty.Name, destDevice, PropertyLabelType.TelePhone);
					if (!string.IsNullOrEmpty(conactProperty.Value))
					{
						string conactPropertyValue = StringUtils.SafeReplace(conactProperty.Value, new string[] { " ", "-" }, string.Empty);
						foreach (IContactNormalProperty destProperty in destContact.Sips)
						{
							string destPropertyValue = StringUtils.SafeReplace(destProperty.Value, new string[] { " ", "-" }, string.Empty);
							if (TransferUtils.SameText(conactPropertyValue, destPropertyValue))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.Sips.Add(labelID, conactProperty.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Related names are matched by text after removing spaces and hyphens, like phone numbers.
		/// A match gets the converted label; an unmatched value is added.
		/// </summary>
		private void MergeRelatedNames(IContact2 srcContact, IContact2 destContact)
		{
			foreach (IContactNormalProperty property in srcContact.RelatedNames)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.RelatedName);
					if (!string.IsNullOrEmpty(property.Value))
					{
						string value = StringUtils.SafeReplace(property.Value, new string[] { " ", "-" }, string.Empty);
						foreach (IContactNormalProperty destProperty in destContact.RelatedNames)
						{
							string destPropertyValue = StringUtils.SafeReplace(destProperty.Value, new string[] { " ", "-" }, string.Empty);
							if (TransferUtils.SameText(value, destPropertyValue))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.RelatedNames.Add(labelID, property.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Social profiles are matched on their raw value. A relabelled match also takes the
		/// source's service provider, and a new entry gets the provider set right after Add.
		/// </summary>
		private void MergeSocialProfiles(IContact2 srcContact, IContact2 destContact)
		{
			foreach (IContactIMProperty property in srcContact.SocialProfiles)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.RelatedName);
					if (!string.IsNullOrEmpty(property.Value))
					{
						// When the labels already agree, the loop breaks before touching
						// ServiceProvider, so a matching profile keeps its own provider.
						foreach (IContactIMProperty destProperty in destContact.SocialProfiles)
						{
							if (TransferUtils.SameText(property.Value, destProperty.Value))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								destProperty.ServiceProvider = property.ServiceProvider;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.SocialProfiles.Add(labelID, property.Value).ServiceProvider = property.ServiceProvider;
						}
					}
				}
			}
		}

		/// <summary>
		/// Emails are compared by their exact value through TransferUtils.SameText. No characters
		/// are stripped, unlike phone numbers.
		/// </summary>
		private void MergeEmail(IContact srcContact, IContact destContact)
		{
			foreach (IContactNormalProperty property in srcContact.Emails)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.WorkHome);
					if (!string.IsNullOrEmpty(property.Value))
					{
						foreach (IContactNormalProperty destProperty in destContact.Emails)
						{
							if (TransferUtils.SameText(property.Value, destProperty.Value))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.Emails.Add(labelID, property.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// IM addresses follow the same pattern as social profiles: a value match is relabelled and
		/// takes the source provider; an unmatched value is added with its provider.
		/// </summary>
		private void MergeIM(IContact srcContact, IContact destContact)
		{
			foreach (IContactIMProperty property in srcContact.IMAddresses)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.IMRole);
					if (!string.IsNullOrEmpty(property.Value))
					{
						foreach (IContactIMProperty destProperty in destContact.IMAddresses)
						{
							if (TransferUtils.SameText(property.Value, destProperty.Value))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								destProperty.ServiceProvider = property.ServiceProvider;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.IMAddresses.Add(labelID, property.Value).ServiceProvider = property.ServiceProvider;
						}
					}
				}
			}
		}

		/// <summary>
		/// A destination date matches when the calendar day is equal, ignoring the time part, and
		/// either the converted label ID or the resolved type label agrees. Dates are not checked
		/// for emptiness, so every non-deleted source date either matches or is added.
		/// </summary>
		private void MergeDate(IContact srcContact, IContact destContact)
		{
			foreach (IContactDateProperty property in srcContact.Dates)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string typeName;
					// typeName receives the source label's LabelName, which is compared below with
					// the LabelName resolved for each destination date.
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.Date, out typeName);
					foreach (IContactDateProperty destProperty in destContact.Dates)
					{
						string label;
						string name;
						// Resolves each destination date's label on the destination device; when
						// the lookup fails, label is empty.
						GetContactPropertyType(destProperty.Name, destDevice, PropertyLabelType.Date, out name, out label);
						if (property.Value.Date == destProperty.Value.Date)
						{
							if (TransferUtils.SameText(labelID, destProperty.Name) || string.Equals(typeName, label, StringComparison.CurrentCultureIgnoreCase))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
					}
					if (!found)
					{
						destContact.Dates.Add(labelID, property.Value);
					}
				}
			}
		}

		/// <summary>
		/// An address matches when the street matches by SameTextStart and city, province, country,
		/// postal code and PO box each compare equal through SameText.
		/// </summary>
		private void MergeAddress(IContact srcContact, IContact destContact)
		{
			foreach (IAddressProperty property in srcContact.Addresses)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.FaxPhone);
					foreach (IAddressProperty destProperty in destContact.Addresses)
					{
						if(TransferUtils.SameTextStart(property.Street, destProperty.Street)
							&& TransferUtils.SameText(property.City, destProperty.City)
							&& TransferUtils.SameText(property.Province, destProperty.Province)
							&& TransferUtils.SameText(property.Country, destProperty.Country)
							&& TransferUtils.SameText(property.PostalCode, destProperty.PostalCode)
							&& TransferUtils.SameText(property.POBox, destProperty.POBox))
						{
							found = true;
							if (TransferUtils.SameText(labelID, destProperty.Name))
							{
								break;
							}
							((IMobileDataItem)destProperty).BeginEdit();
							destProperty.Name = labelID;
							((IMobileDataItem)destProperty).EndEdit();
							break;
						}
					}
					if (!found)
					{
						// A new address copies the structured fields and the formatted Address.
						// Unlike TransferRowToAddress, it does not fill an empty Street from
						// Address.
						IAddressProperty addressProperty = destContact.Addresses.Add(labelID);
						addressProperty.Address = property.Address;
						addressProperty.Country = property.Country;
						addressProperty.Province = property.Province;
						addressProperty.City = property.City;
						addressProperty.SubLocality = property.SubLocality;
						addressProperty.Street = property.Street;
						addressProperty.PostalCode = property.PostalCode;
						addressProperty.POBox = property.POBox;
					}
				}
			}
		}

		/// <summary>
		/// An organization matches only when company, title, department, job and office location
		/// all agree. A new one is created with company and title, and the other three fields are
		/// set afterwards.
		/// </summary>
		private void MergeOrganization(IContact srcContact, IContact destContact)
		{
			foreach (IOrganizationProperty property in srcContact.Organizations)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.Orzanization);
					foreach (IOrganizationProperty destProperty in destContact.Organizations)
					{
						if (TransferUtils.SameText(property.Company, destProperty.Company)
							&& TransferUtils.SameText(property.Title, destProperty.Title)
							&& TransferUtils.SameText(property.Department, destProperty.Department)
							&& TransferUtils.SameText(property.Job, destProperty.Job)
							&& TransferUtils.SameText(property.OfficeLocation, destProperty.OfficeLocation))
						{
							found = true;
							if (TransferUtils.SameText(labelID, destProperty.Name))
							{
								break;
							}
							((IMobileDataItem)destProperty).BeginEdit();
							destProperty.Name = labelID;
							((IMobileDataItem)destProperty).EndEdit();
							break;
						}
					}
					if (!found)
					{
						IOrganizationProperty organizationProperty = destContact.Organizations.Add(labelID, property.Company, property.Title);
						organizationProperty.Department = property.Department;
						organizationProperty.Job = property.Job;
						organizationProperty.OfficeLocation = property.OfficeLocation;
					}
				}
			}
		}

		/// <summary>
		/// Websites are matched by exact value through SameText. A match is relabelled when needed;
		/// otherwise the URL is added.
		/// </summary>
		private void MergeWebSite(IContact srcContact, IContact destContact)
		{
			foreach (IContactNormalProperty property in srcContact.Websites)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					bool found = false;
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.InternetAddress);
					if (!string.IsNullOrEmpty(property.Value))
					{
						foreach (IContactNormalProperty destProperty in destContact.Websites)
						{
							if (TransferUtils.SameText(property.Value, destProperty.Value))
							{
								found = true;
								if (TransferUtils.SameText(labelID, destProperty.Name))
								{
									break;
								}
								((IMobileDataItem)destProperty).BeginEdit();
								destProperty.Name = labelID;
								((IMobileDataItem)destProperty).EndEdit();
								break;
							}
						}
						if (!found)
						{
							destContact.Websites.Add(labelID, property.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Notes use the same two modes as nicknames, chosen by the Note capability: separate
		/// distinct entries, or text appended with a newline to the first existing note.
		/// </summary>
		private void MergeNote(IContact srcContact, IContact destContact)
		{
			foreach (IContactStringProperty str in srcContact.Notes)
			{
				if ((((IMobileDataItem)str).ItemState != DataItemState.Deleted) && !string.IsNullOrEmpty(str.Value))
				{
					if ((destCapacitabibities & ContactCapacitabilities.Note) == ContactCapacitabilities.Note)
					{
						if (!PropExists(destContact.Notes, str.Value))
						{
							destContact.Notes.Add(str.Value);
						}
					}
					else
					{
						IContactStringProperty prop;
						if (!FindProp(destContact.Notes, str.Value, out prop))
						{
							if (prop != null)
							{
								((IMobileDataItem)prop).BeginEdit();
								prop.Value += Environment.NewLine + str.Value;
								((IMobileDataItem)prop).EndEdit();
							}
							else
							{
								destContact.Notes.Add(str.Value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes a group name specific to an account type. For example, "Ungrouped" with type "abc"
		/// gives "Ungrouped_abc", while "Ungrouped_ABC" is returned unchanged because the suffix
		/// test ignores case. An empty group name returns the type itself, and an empty type
		/// returns the name unchanged. accountName is not used.
		/// </summary>
		private string GroupNameConcatAccount(string groupName,string accountName,string accountType)
		{
			if (string.IsNullOrEmpty(groupName))
			{
				return accountType;
			}
			if (!string.IsNullOrEmpty(accountType)
				&& !groupName.EndsWith("_" + accountType, StringComparison.CurrentCultureIgnoreCase))
			{
				groupName = groupName + "_" + accountType;
				return groupName;
			}
			return groupName;
		}

		/// <summary>
		/// Returns the first destination group with the given name whose account matches
		/// accountName. An empty accountName never matches, so it always yields null.
		/// </summary>
		private IContactGroup FindDestGroup(string accountName, string groupName)
		{
			// Enumeration of the shared group list happens under its SyncRoot so it does not race
			// other code holding the same lock.
			lock (this.destDevice.ContactManager.Groups.SyncRoot)
			{
				foreach(IContactGroup group in this.destDevice.ContactManager.Groups)
				{
					if (TransferUtils.SameText(groupName, group.Name) && !string.IsNullOrEmpty(accountName)
						&& TransferUtils.SameText(group.AccountName, accountName))
					{
						return group;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds destination group IDs to targetContact. Each ID is added only if not already
		/// present, so running this again for the same pair adds nothing.
		/// </summary>
		private void ProcessContactGroup(IContact sContact, IContact targetContact)
		{
			if (sContact.Groups.Count != 0)
			{
				int destGroupID;

				// In Lockdown mode, groups are matched by name within the source contact's account
				// name. In any other mode, each source group is compared with every destination
				// group through IsContactBelongsToGroup.
				if (this.destDevice.Connection.Mode == DeviceConnectionMode.Lockdown)
				{
					foreach (IContactGroupProperty group in sContact.Groups)
					{
						IContactGroup destGroup = FindDestGroup(sContact.AccountName, group.Name);
						if (destGroup != null)
						{
							destGroupID = destGroup.Id;
							if (!targetContact.Groups.Contains(destGroupID))
							{
								targetContact.Groups.Add(destGroupID);
							}
						}
					}
				}
				else
				{
					foreach (IContactGroupProperty group in sContact.Groups)
					{
						lock (this.destDevice.ContactManager.Groups.SyncRoot)
						{
							foreach (IContactGroup destGroup in this.destDevice.ContactManager.Groups)
							{
								if (IsContactBelongsToGroup(sContact, group, destGroup))
								{
									destGroupID = destGroup.Id;
									if (!targetContact.Groups.Contains(destGroupID))
									{
										targetContact.Groups.Add(destGroupID);
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// A contact without groups gets a default group unless its source account is of
				// the Phone kind.
				if (this.transferArgs.GetSourceAccountType(sContact.AccountName) != AccountKind.Phone) 
				{
					//这段代码作用是保证从phone拖到itunes的联系人全部会被归到ungrouped的组里面
					if (this.transferArgs.IsAnyAccountGroupContainsContacts(sContact.AccountName))
					{
						// If some group in the contact's account holds contacts, the contact goes
						// to "Ungrouped_<type>" under the default account. With an empty
						// AccountType no group is assigned, and a lookup result of -1 means no
						// such group exists.
						int tempID = -1;
						string tempName = "Ungrouped";
						if (!string.IsNullOrEmpty(sContact.AccountType))
						{
							tempName = this.GroupNameConcatAccount(tempName, sContact.AccountName, sContact.AccountType);
							tempID = GetGroupIDByName(tempName, this.transferArgs.defaultAccountName);
							if (tempID > -1)
							{
								if (!targetContact.Groups.Contains(tempID))
								{
									targetContact.Groups.Add(tempID);
								}
							}
						}
					}
					else
					{
						//如果导入的联系人所对应账户里面有分组里面不包含任何联系人，则将导入的联系人放到与其账户名同名的组里面（比如qqcontact：）目前手机端支持qq联系人的分组，pc端不支持。
						//这样是为了保证导进来（将pc端所支持账户下的联系人拖到phone端）后依然可以在相应的中显示。
						int tempID = GetGroupIDByName(sContact.AccountType, this.transferArgs.defaultAccountName);
						// Otherwise the contact goes to the group named exactly after its account
						// type under the default account, if that group exists.
						if (tempID > -1)
						{
							if (!targetContact.Groups.Contains(tempID))
							{
								targetContact.Groups.Add(tempID);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only destination groups in the default account can match. For Phone-kind sources, an
		/// equal group name is enough. Otherwise the source group is found by its ID on the source
		/// device, and its name is compared with the target name both plainly and with the
		/// account-type suffix added by GroupNameConcatAccount.
		/// </summary>
		private bool IsContactBelongsToGroup(IContact sourceContact, IContactGroupProperty contactGroup, IContactGroup targetGroup)
		{
			if (TransferUtils.SameText(targetGroup.AccountName, this.transferArgs.defaultAccountName))
			{
				//判断是否是只是分组名字相同呢？
				if (this.transferArgs.GetSourceAccountType(sourceContact.AccountName) == AccountKind.Phone && TransferUtils.SameText(contactGroup.Name, targetGroup.Name))
				{
					return true;
				}

				string groupName = GetGroupNameById(this.sourceDevice, contactGroup.GroupId);
				if (TransferUtils.SameText(groupName, targetGroup.Name))
				{
					return true;
				}
				groupName = GroupNameConcatAccount(groupName, sourceContact.AccountName, sourceContact.AccountType);
				if (TransferUtils.SameText(groupName, targetGroup.Name))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the ID of the group matching both name and account, or -1 when none does.
		/// Callers test for a result greater than -1, so -1 must stay the not-found value.
		/// </summary>
		private int GetGroupIDByName(string groupName, string accountName)
		{
			lock (this.destDevice.ContactManager.Groups.SyncRoot)
			{
				//比如Outlook.Contact和Facebook.Contact里面的分组名称都是Ungrouped，但是拖到iTunes里面的时候应当分成两个分组。
				foreach (IContactGroup group in this.destDevice.ContactManager.Groups)
				{
					if (TransferUtils.SameText(group.Name, groupName) && TransferUtils.SameText(group.AccountName, accountName))
					{
						return group.Id;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Finds a group name by ID on the given device without taking the SyncRoot lock; an
		/// unknown ID returns an empty string.
		/// </summary>
		private string GetGroupNameById(IMobileDevice device, int groupId)
		{
			foreach (IContactGroup group in device.ContactManager.Groups)
			{
				if (group.Id == groupId)
				{
					return group.Name;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Compares names with tolerance for word order. Each key is normalized with the same
		/// SafeReplace call, and the contacts count as equal when the composed full names match,
		/// the three parts match, or given and family names are swapped. For example, given "John"
		/// family "Smith" against given "Smith" family "John", with equal middle names, matches
		/// through the swapped-parts test.
		/// </summary>
		private bool ContactNameEquals(IContact contact1, IContact contact2)
		{
			bool retValue = false;
			//Prefix + GenverName + MiddleName + FamilyName + Suffix
			string key1 = StringUtils.SafeReplace(IContactHelper.GetFullNameForCompare(contact1), " +", "");
			string key2 = StringUtils.SafeReplace(IContactHelper.GetFullNameForCompare(contact2), " +", "");
			string f1 = StringUtils.SafeReplace(contact1.FamilyName, " +", "");
			string f2 = StringUtils.SafeReplace(contact2.FamilyName, " +", "");
			string m1 = StringUtils.SafeReplace(contact1.MiddleName, " +", "");
			string m2 = StringUtils.SafeReplace(contact2.MiddleName, " +", "");
			string g1 = StringUtils.SafeReplace(contact1.GivenName, " +", "");
			string g2 = StringUtils.SafeReplace(contact2.GivenName, " +", "");

			if (key1 == key2)
			{
				retValue = true;
			}
			else if (f1 == f2 && m1 == m2 && g1 == g2)
			{
				retValue = true;
			}
			else if (f1 == g2 && m1 == m2 && g1 == f2)
			{
				retValue = true;
			}
			else if (g1 + m1 + f1 == g2 + m2 + f2)
			{
				retValue = true;
			}
			else if (g1 + m1 + f1 == f2 + m2 + g2)
			{
				retValue = true;
			}
			else if (f1 + m1 + g1 == f2 + m2 + g2)
			{
				retValue = true;
			}
			else if (f1 + m1 + g1 == g2 + m2 + f2)
			{
				retValue = true;
			}

			return retValue;
		}

		/// <summary>
		/// True when both contacts have no numbers, or when any pair of numbers is equal after
		/// removing spaces and hyphens. When only one side has numbers, the result is false, which
		/// blocks the match.
		/// </summary>
		private bool IsSameNumbers(IContact sContact, IContact destContact)
		{
			if (sContact.PhoneNumbers.Count == 0 && destContact.PhoneNumbers.Count == 0)
			{
				return true;
			}
			foreach (IContactNormalProperty property in sContact.PhoneNumbers)
			{
				string tNumber = StringUtils.SafeReplace(property.Value, new string[] { " ", "-" }, string.Empty);
				foreach (IContactNormalProperty destProperty in destContact.PhoneNumbers)
				{
					string dNumber = StringUtils.SafeReplace(destProperty.Value, new string[] { " ", "-" }, string.Empty);
					if (TransferUtils.SameText(tNumber, dNumber))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when both contacts have no emails, or when any source email equals any destination
		/// email through SameText.
		/// </summary>
		private bool IsSameEmails(IContact sContact, IContact destContact)
		{
			if (sContact.Emails.Count == 0 && destContact.Emails.Count == 0)
			{
				return true;
			}
			foreach (IContactNormalProperty property in sContact.Emails)
			{
				foreach (IContactNormalProperty destProperty in destContact.Emails)
				{
					if (TransferUtils.SameText(property.Value, destProperty.Value))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Decides whether the source contact should be merged into an existing one. SkipDuplicate
		/// takes precedence and hands matching to the shared transfer arguments. With Merge, the
		/// first destination contact whose name, numbers and emails all agree is returned. With
		/// neither option set, the result is always false, so the contact is added as new.
		/// </summary>
		private bool FindSameContact(IContact sContact, IContactList tContactData, out IContact targetContact)
		{
			if (SkipDuplicate)
			{
				return transferArgs.FindDuplicateItem(sContact, out targetContact);
			}

			if (Merge)
			{
				//如果选择合并相同的联系人，则逐个检测联系人，否则写入联系人数据库
				lock (tContactData.SyncRoot)
				{
					foreach (IContact conData in tContactData)
					{
						bool nameSame = ContactNameEquals(sContact, conData);
						//名字相同则检测数据
						if (nameSame)
						{
							bool sameNumber = IsSameNumbers(sContact, conData);
							bool sameEmails = IsSameEmails(sContact, conData);
							if (nameSame && sameNumber && sameEmails)
							{
								targetContact = conData;
								return true;
							}
						}
					}
				}
			}

			targetContact = null;
			return false;
		}

		/// <summary>
		/// Copies each SIP entry with its converted label. No ItemState check is made here, unlike
		/// most other copy methods.
		/// </summary>
		private void TransferRowToSip(IContactNormalPropertyList sSips, IContact tContact)
		{
			foreach (IContactNormalProperty str in sSips)
			{
				string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.Sip);
				tContact.Sips.Add(label, str.Value);
			}
		}

		/// <summary>
		/// Copies each address with its converted label. When the source has no Street, the
		/// formatted Address is used as the street.
		/// </summary>
		private void TransferRowToAddress(IContactAddressPropertyList sAddresses, IContact tContact)
		{
			foreach (IAddressProperty str in sAddresses)
			{
				string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.FaxPhone);
				IAddressProperty addProp = tContact.Addresses.Add(label);
				addProp.City = str.City;
				addProp.Country = str.Country;
				addProp.SubLocality = str.SubLocality;
				addProp.POBox = str.POBox;
				addProp.PostalCode = str.PostalCode;
				addProp.Province = str.Province;
				addProp.ExtendedData = str.ExtendedData;
				addProp.Address = str.Address;
				addProp.Street = string.IsNullOrEmpty(str.Street) ? str.Address : str.Street;
			}
		}

		/// <summary>
		/// Copies non-deleted phone numbers with converted labels and keeps the Primary flag of
		/// each.
		/// </summary>
		private void TransferRowToPhoneNumbers(IContactNormalPropertyList sPhones, IContact tContact)
		{
			foreach (IContactNormalProperty str in sPhones)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.TelePhone);
					IContactNormalProperty phoneprop = tContact.PhoneNumbers.Add(label, str.Value);
					phoneprop.Primary = str.Primary;
				}
			}
		}

		/// <summary>
		/// Copies non-deleted organizations. Company and title go to Add, and the other fields,
		/// including Title again, are set on the returned property.
		/// </summary>
		private void TransferRowToOrg(IContactOrganizationPropertyList sOrgs, IContact tContact)
		{
			foreach (IOrganizationProperty str in sOrgs)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.Orzanization);
					IOrganizationProperty orgProp = tContact.Organizations.Add(label, str.Company, str.Title);
					orgProp.Symbol = str.Symbol;
					orgProp.Job = str.Job;
					orgProp.Title = str.Title;
					orgProp.CompanyPronunciation = str.CompanyPronunciation;
					orgProp.Department = str.Department;
					orgProp.OfficeLocation = str.OfficeLocation;
				}
			}
		}

		/// <summary>
		/// Copies non-deleted IM addresses together with their service provider.
		/// </summary>
		private void TransferRowToIM(IContactIMPropertyList sIMs, IContact tContact)
		{
			foreach (IContactIMProperty str in sIMs)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.IMRole);
					IContactIMProperty imProp = tContact.IMAddresses.Add(label, str.Value);
					imProp.ServiceProvider = str.ServiceProvider;
				}
			}
		}

		/// <summary>
		/// Copies non-deleted emails and keeps their Primary flag.
		/// </summary>
		private void TransferRowToEmails(IContactNormalPropertyList sEmails, IContact tContact)
		{
			foreach (IContactNormalProperty str in sEmails)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.WorkHome);
					IContactNormalProperty emProp = tContact.Emails.Add(label, str.Value);
					emProp.Primary = str.Primary;
				}
			}
		}

		/// <summary>
		/// Copies non-deleted websites with converted labels.
		/// </summary>
		private void TransferRowToWeb(IContactNormalPropertyList sWebSites, IContact tContact)
		{
			foreach (IContactNormalProperty str in sWebSites)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.InternetAddress);
					tContact.Websites.Add(label, str.Value);
				}
			}
		}

		/// <summary>
		/// Copies non-deleted dates. The value is passed through Convert.ToDateTime before it is
		/// added.
		/// </summary>
		private void TransferRowToDate(IContactDatePropertyList sDates, IContact tContact)
		{
			foreach (IContactDateProperty str in sDates)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					string label = ConvertLabel(sourceDevice, str.Name, destDevice, PropertyLabelType.Date);
					tContact.Dates.Add(label, Convert.ToDateTime(str.Value));
				}
			}
		}

		/// <summary>
		/// Copies non-deleted nicknames as separate entries without checking the destination
		/// capability; only the merge path folds values into one entry.
		/// </summary>
		private void TransferRowToNickName(IContactStringPropertyList sNicks, IContact tContact)
		{
			foreach (IContactStringProperty str in sNicks)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					tContact.NickNames.Add(str.Value);
				}
			}
		}

		/// <summary>
		/// Copies non-deleted notes as separate entries.
		/// </summary>
		private void TransferRowToNotes(IContactStringPropertyList sNotes, IContact tContact)
		{
			foreach (IContactStringProperty str in sNotes)
			{
				if (((IMobileDataItem)str).ItemState != DataItemState.Deleted)
				{
					tContact.Notes.Add(str.Value);
				}
			}
		}

		/// <summary>
		/// Copies non-deleted related names with converted labels.
		/// </summary>
		private void TransferRowToRelatedNames(IContactNormalPropertyList relatedNames, IContact2 tContact)
		{
			foreach (IContactNormalProperty property in relatedNames)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.RelatedName);
					tContact.RelatedNames.Add(labelID, property.Value);
				}
			}
		}

		/// <summary>
		/// Copies non-deleted social profiles with converted labels and sets each new entry's
		/// service provider.
		/// </summary>
		private void TransferRowToSocialProfiles(IContactIMPropertyList socialProfiles, IContact2 tContact)
		{
			foreach (IContactIMProperty property in socialProfiles)
			{
				if (((IMobileDataItem)property).ItemState != DataItemState.Deleted)
				{
					string labelID = ConvertLabel(sourceDevice, property.Name, destDevice, PropertyLabelType.RelatedName);
					tContact.SocialProfiles.Add(labelID, property.Value).ServiceProvider = property.ServiceProvider;
				}
			}
		}

		/// <summary>
		/// Fills the scalar fields of a newly added contact.
		/// </summary>
		private void TransferRowToContact(IContact sContact, IContact dContact)
		{
			// A non-empty default account from the transfer arguments overrides the source's
			// account name and type, so imported contacts land in the destination's chosen
			// account.
			if (!string.IsNullOrEmpty(transferArgs.defaultAccountName))
			{
			 	dContact.AccountName = transferArgs.defaultAccountName;
				dContact.AccountType = transferArgs.defaultAccountType;
			}
			else
			{
				dContact.AccountName = sContact.AccountName;
				dContact.AccountType = sContact.AccountType;
            }
			dContact.CreateTime = sContact.CreateTime;
			dContact.ModifiedTime = sContact.ModifiedTime;
			dContact.Favorited = sContact.Favorited;
			dContact.FamilyPronunciation = sContact.FamilyPronunciation;
			dContact.GivenPronunciation = sContact.GivenPronunciation;
			dContact.MiddlePronunciation = sContact.MiddlePronunciation;
			dContact.MiddleName = sContact.MiddleName;
			dContact.FullName = sContact.FullName;
			dContact.Picture = sContact.Picture;
			dContact.PictureData = sContact.PictureData;
			dContact.RingTone = sContact.RingTone;
			dContact.Suffix = sContact.Suffix;
			dContact.Prefix = sContact.Prefix;
		}

		/// <summary>
		/// Translates a source label to the destination. The stored value is read as a numeric
		/// label ID or as a label name on the task's source device, then resolved on the task's
		/// destination device. If the source label is not found, the value is returned unchanged.
		/// </summary>
		private string ConvertLabel(IMobileDevice sourceDevice, string value, IMobileDevice destDevice, PropertyLabelType labelType)
		{
			string label;
			string type;
			if (GetContactPropertyType(value, this.sourceDevice, labelType, out label, out type))
			{
				return GetContactLabelTypeID(label, type, this.destDevice, labelType);
			}
			return value;
		}


		/// <summary>
		/// Same as the other ConvertLabel, but also returns the source label's LabelName in
		/// typeName, which is empty when the lookup fails. MergeDate uses it to compare label
		/// types.
		/// </summary>
		private string ConvertLabel(IMobileDevice sourceDevice, string value, IMobileDevice destDevice, PropertyLabelType labelType, out string typeName)
		{
			string type;
			if (GetContactPropertyType(value, this.sourceDevice, labelType, out type, out typeName))
			{
				return GetContactLabelTypeID(type, typeName, this.destDevice, labelType);
			}
			return value;
		}

		/// <summary>
		/// Looks up a label by ID when value parses as an int, otherwise by text, and outputs its
		/// Name and LabelName. For example, "3" is looked up as ID 3. On failure, both outputs are
		/// empty and the result is false.
		/// </summary>
		private bool GetContactPropertyType(string value, IMobileDevice device, PropertyLabelType labelType, out string name, out string labelName)
		{
			int id;
			if (int.TryParse(value, out id))
			{
				IContactPropertyLabel label = device.ContactManager.Labels.Find(id, labelType);
				if (label != null)
				{
					name = label.Name;
					labelName = label.LabelName;
					return true;
				}
			}
			else
			{
				IContactPropertyLabel label = device.ContactManager.Labels.Find(value, labelType);
				if (label != null)
				{
					name = label.Name;
					labelName = label.LabelName;
					return true;
				}
			}
			name = string.Empty;
			labelName = string.Empty;
			return false;
		}

		/// <summary>
		/// Resolves a label on the destination device, first by labelName and then by name. A
		/// user-defined label returns its numeric ID as text. A built-in label whose Name and
		/// LabelName differ returns its LabelName. In all other cases, labelName is returned, or
		/// name when labelName is empty. For example, name "home" with an empty labelName and no
		/// label found returns "home".
		/// </summary>
		private string GetContactLabelTypeID(string name, string labelName, IMobileDevice device, PropertyLabelType labelType)
		{
			IContactPropertyLabel label = device.ContactManager.Labels.Find(labelName, labelType);
			if (null == label)
			{
				label = device.ContactManager.Labels.Find(name, labelType);
			}
			if (label != null)
			{
				if (label.Kind == PropertyLabelKind.UserDefined)
				{
					return label.Id.ToString();
				}
				if (!string.Equals(label.Name, label.LabelName))
				{
					return label.LabelName;
				}
			}
			if (string.IsNullOrEmpty(labelName))
			{
				return name;
			}
			return labelName;
		}
		#endregion

		#region properties
		/// <summary>
		/// Both managers are the devices' contact managers; the base class uses them as the content
		/// source and destination.
		/// </summary>
		public override IMobileResManager SourceContentManager
		{
			get { return sourceDevice.ContactManager; }
		}

		public override IMobileResManager DestContentManager
		{
			get { return destDevice.ContactManager; }
		}
		#endregion

		#region data members

		/// <summary>
		/// The source contact set by the constructor; MergeContacts also reads it directly.
		/// </summary>
		private IContact sContact;
		/// <summary>
		/// The destination's contact capabilities, captured at the start of Transfer; they decide
		/// whether notes and nicknames are kept as separate entries.
		/// </summary>
		private ContactCapacitabilities destCapacitabibities;
		/// <summary>
		/// Transfer arguments shared by the contacts of one transfer: duplicate lookup and count,
		/// default account, and account-kind queries. They are set by Transfer and must be set
		/// before any group or matching method runs.
		/// </summary>
		private ContactsTransferArgs transferArgs;
		#endregion
	}
}
