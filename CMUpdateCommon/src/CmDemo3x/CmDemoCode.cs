/*
 * Wraps CodeMeter API calls that list the attached containers, read one container's firm update
 * counter for a given firm code, and apply a remote update file. Each method creates its own API
 * object, opens an access handle, does its query or action and releases the handle before it
 * returns. Outcomes come back as counts, out parameters and booleans, with -1 or false signalling
 * failure.
 */
using System;

namespace CMUpdateCommon.CmDemo3x
{
	public class CmDemoCode
	{
		static char[] hexDigits = 
		{
			'0', '1', '2', '3', '4', '5', '6', '7',
			'8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
		};

		private CodeMeter.Api cm = null;

		public string copyright
		{
			get { return "Copyright (C) 2004-2011 by WIBU-SYSTEMS AG. All rights reserved."; }
		}

		public string version
		{
			get { return "CmDemo Version 4.30.22.500 of 2010-03-03"; }
		}

		public int GetBoxListingLocal(out string serials, out CodeMeter.CmBoxInfo[] currentBoxInfo)
		{
			// Forwards with a zero subsystem option; GetBoxListing decides the -1 and count return
			// rules.
			return GetBoxListing(0, out serials, out currentBoxInfo);
		}

		/// <summary>
		/// Liste der (Sub)Systemcontainer bzw. deren Seriennummern der COntainer lesen. Kann nur für
		/// LukWin/Lustlw/CmStick bzw. LukWinNet/NetLustlw funktionieren
		/// </summary>
		/// <param name="subsystem">CmStick,CmActLicense,CmMobile,CmDongle,CmWibuBox,CmNWibuBox oder NetServer</param>
		/// <param name="serials"></param>
		/// <param name="currentBoxInfo"></param>
		/// <returns>-1 bei Fehler</returns>
		private int GetBoxListing(CodeMeter.CmAccessOption subsystem, out string serials, out CodeMeter.CmBoxInfo[] currentBoxInfo)
		{
			CodeMeter.HCMSysEntry entry = null;
			serials = "";
			currentBoxInfo = null;

			// gewählten Sybsystem-Server aufrufen
			CodeMeter.Api cm = new CodeMeter.Api();

			// KEY/STRING option CM_AC_BOX_SERIAL macht das Lesen der Boxinfo schneller als ber CmGetInfo!
			CodeMeter.CmAccess acc = new CodeMeter.CmAccess();
			acc.Ctrl = CodeMeter.CmAccess.Option.CM_AC_BOX_SERIAL;		// die BoxSerialNumer lesen

			// A null handle means access failed; the outputs stay as an empty string and a null
			// array.
			entry = cm.CmAccess(subsystem, acc);
			if (entry == null)
				return -1;

			currentBoxInfo = cm.CmGetBoxes(entry, CodeMeter.CmGetBoxesOption.CM_GBX_NONE);
			// An empty box array is an error only when the last error code is not 201; with 201
			// the method goes on and returns 0.
			if (currentBoxInfo.Length == 0)
			{
				if (201 != (int)cm.CmGetLastErrorCode())
				{
					cm.CmRelease(entry);
					return -1;
				}
			}
			else
			{
				// Builds a pipe-separated list of BoxMask-SerialNumber pairs, e.g. boxes 3/1234
				// and 3/5678 give "3-1234|3-5678".
				for (int j = 0; j < currentBoxInfo.Length; j++)
				{
					serials += currentBoxInfo[j].BoxMask.ToString() + "-" + currentBoxInfo[j].SerialNumber.ToString();

					if (j < (currentBoxInfo.Length - 1))
						serials += "|";
				}
			}

			// A failed release turns an otherwise good listing into -1, although serials and
			// currentBoxInfo are already filled.
			if (!cm.CmRelease(entry))
				return -1;

			// The container count, which is 0 in the tolerated empty case.
			return currentBoxInfo.Length;
		}

        public bool GetFirmUpdateCounter(CodeMeter.CmBoxInfo currentBoxInfo, UInt32 firmCode, out UInt32 FUC)
        {
          // FUC stays 0 on each failure path, and ClsCodeMeter reads a 0 counter as no usable
          // container.
          FUC = 0;

          // Das eigene Subsystem mit eigenem Firmcode CmDefaultFirmCode oeffnen
          CodeMeter.HCMSysEntry entry;

          CodeMeter.Api cm = new CodeMeter.Api();
          CodeMeter.CmAccess acc = new CodeMeter.CmAccess();

          // Ohne ReadAccess wird immer versucht die Remote-Anschlüsse zu öffnen
          acc.Ctrl = CodeMeter.CmAccess.Option.CM_AC_NO_LOCAL |
                     CodeMeter.CmAccess.Option.CM_AC_CONTAINERS;
          acc.FirmCode = firmCode;
          acc.BoxInfo = currentBoxInfo;
          entry = cm.CmAccess(0, acc);
          if (entry == null)
            return false;

          CodeMeter.CmBoxEntry[] boxlist;
          boxlist = cm.CmGetBoxContents(entry, CodeMeter.CmGetBoxContentsOption.CM_GBC_PEN_DEM | CodeMeter.CmGetBoxContentsOption.CM_GBC_FIRMCODE, firmCode, currentBoxInfo);
          // The handle is released right after the content query, before the result is checked, so
          // neither return below leaves it open.
          cm.CmRelease(entry);
          if (boxlist.Length == 0)
            return false;

          // Only the first entry's counter is read, even if the query returned several.
          FUC = boxlist[0].FirmUpdateCounter;

          return true;
        }

        public bool ExecuteRemoteUpdateFile(string remoteUpdateFile)
        {
          CodeMeter.Api cm = new CodeMeter.Api();
          CodeMeter.CmAccess acc = new CodeMeter.CmAccess();
          bool success = true;
          byte[] remoteUpdate;

          try
          {
            // A missing or unreadable file returns false before any CodeMeter handle is opened.
            remoteUpdate = System.IO.File.ReadAllBytes(remoteUpdateFile);
          }
          catch (Exception)
          {
            return false;
          }

          // Unlike GetFirmUpdateCounter, no firm code or box info is set on the access structure
          // here.
          acc.Ctrl |= CodeMeter.CmAccess.Option.CM_AC_BOX_SERIAL;
          CodeMeter.HCMSysEntry entry = cm.CmAccess(0, acc);

          if (entry == null)
          {
            return false;
          }

          // Ausfuehren
          CodeMeter.CmFas[] cmfaslist;
          // Sends the file's raw bytes in direct remote update mode; the returned CmFas list is
          // not examined.
          success = cm.CmExecuteRemoteUpdate(entry, CodeMeter.CmExecuteRemoteUpdateOption.UPDATE_REMOTE_DIRECT, remoteUpdate, null, out cmfaslist);

          // Both branches release the handle once, so the result is just whether the update call
          // succeeded.
          if (success == false)
          {
            cm.CmRelease(entry);
            return false;
          }
          else
          {
            success = true;
          }

          cm.CmRelease(entry);
          return success;
        }
    }
}
