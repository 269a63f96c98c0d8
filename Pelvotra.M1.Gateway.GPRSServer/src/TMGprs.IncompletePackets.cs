/*
 * Reassembles device packets that arrive split across several socket reads, keeping at most one
 * pending fragment per remote endpoint in _dictIncompletePackets; the M1Data and M2Mv2 paths share
 * this cache. A check method returns true with the buffer to process now, which is either the
 * original or the cached fragment with the new bytes appended. It returns false when processing
 * must stop. The same code converts report times between UTC and a device or default zone, and
 * fills zero coordinates from earlier reports. Zone checks are queued by QueueProcessZoneChecking
 * and drained by worker threads that StartZoneChecking launches; those threads run until
 * _isStopping is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Net.Sockets;
using System.Resources;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using NodaTime;
using Pelvotra.M1.Business;
using Pelvotra.M1.Commons;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Network;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.Gateway.GPRSServer
{
	internal partial class TMGprs : ServiceBase
	{
		/// <summary>
		/// Writes the packet's raw source text to a per-device NLog logger keyed by the device ID,
		/// only when _enableDeviceLogger is set; a null device or packet is skipped.
		/// </summary>
		private void DeviceLogger(Device dev, M1Data mdata)
		{
			if (!_enableDeviceLogger) return;
			if (dev == null) return;
			if (mdata == null) return;
			NLog.Logger logger = LogHelper.GetLoggerForDevice(dev.ID.ToString());
			logger.Info(mdata.BytesSourceStr);
		}

		/// <summary>
		/// Acts only on reports of Type 4 whose first main report has Latitude "0". It copies
		/// latitude, longitude, distance, bearing and landmark from the same device's newest
		/// earlier report that has a usable latitude. Errors are logged and swallowed, leaving the
		/// zero coordinates in place.
		/// </summary>
		private void DoCheckLowPowerLocation(LocationReport lr)
		{
			if (lr.Type != 4)
			{
				return;
			}

			MainReport mrSender = lr.MainReports.FirstOrDefault();
			if (mrSender == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(mrSender.Latitude))
			{
				return;
			}
			
			// Only an exact "0" counts as missing, so a value such as "0.0" is kept as it is.
			if (mrSender.Latitude != "0")
			{
				return;
			}

			try
			{
				using (LINQ_SQL_CoreDataContext dbcontext = new LINQ_SQL_CoreDataContext(sDBConnectionString))
				{

				// The inner query picks the single newest report strictly before this report's
				// time with a non-null, non-"0" latitude; the outer select returns that whole row
				// so its MainReports can be read. The time is passed as text to the second, so
				// sub-second differences are ignored.
				string sql = "select * from locationreport where id in (select top(1) locationreport.id from locationreport inner join mainreport " +
				             "on locationreport.id = mainreport.report_id " +
				             " where device_id = {0} and datetime_actual < {1} and (Latitude is not null and Latitude != '0') " +
				             "order by datetime_actual desc)";

				LocationReport prvLastLocationReport = dbcontext.ExecuteQuery<LocationReport>(sql, lr.Device_ID, lr.DateTime_Actual.Value.ToString("yyyy-MM-dd HH:mm:ss")).ToList().FirstOrDefault();

				if (prvLastLocationReport != null)
				{
					MainReport prev_mr = prvLastLocationReport.MainReports.FirstOrDefault();
					InfoReport prev_ir = lr.InfoReports.FirstOrDefault();

					if (prev_mr != null)
					{
						mrSender.Latitude = prev_mr.Latitude;
						mrSender.Longitude = prev_mr.Longitude;
						mrSender.Distance = prev_mr.Distance;
						mrSender.Bearing = prev_mr.Bearing;
						mrSender.Landmark = prev_mr.Landmark;
					}
				}
				}
			}
			catch (Exception ee)
			{
				objMainLogging.Error("Error occurred while getting previous coordinates: " + ee.Message);
			}
		}

		/// <summary>
		/// Decides what to do with an M1 buffer that did not parse as a complete packet. It returns
		/// false with a null newEdr when the buffer was cached. It returns false with the original
		/// buffer when the endpoint is unknown, and nothing is cached in that case.
		/// </summary>
		private Boolean checkIncompletePackets(M1GprsClientConnection gprsClientSender, EAGprsClientDataReceivedEventArgs edr, M1Data mdata, out EAGprsClientDataReceivedEventArgs newEdr)
		{
			if (mdata.IsValid)
			{
				newEdr = edr;
				return true;
			}

			string remoteEndPoint = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();

			objMainLogging.Info("Checking incomplete packets for: " + remoteEndPoint);

			EAGprsClientDataReceivedEventArgs incompletePacket = null;

			Boolean foundIncompletePacket = _dictIncompletePackets.TryGetValue(remoteEndPoint, out incompletePacket);

			// Without a real endpoint there is no key to join fragments under, so the buffer is
			// neither cached nor merged.
			if (remoteEndPoint == M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT)
			{
				newEdr = edr;
				return false;
			}

			if (!mdata.IsValid)
			{
				// A valid header with fewer bytes than the declared length starts a new packet and
				// replaces any fragment already cached for this endpoint.
				if (mdata.IsValidHeader && !mdata.IsValidPacketLength)
				{
					objMainLogging.Info("New INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(edr.Data));
					_dictIncompletePackets.AddOrUpdate(remoteEndPoint, edr);
					newEdr = null;
					return false;
				}
				else if (!mdata.IsValidHeader)
				{
					// A headerless buffer that still passes the protocol check becomes a new
					// cached fragment when nothing is pending or the pending one is too old. For
					// example, with _waitPacketPartsSeconds at 30 and a fragment 45 seconds apart
					// by GetAbsoluteDiff, the buffer replaces it.
					objMainLogging.Info("Appending INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(edr.Data));
					//if possibly the start of a new packet, check it before appending
					//new start
					if (mdata.IsValidProtocol
						&& ( (!foundIncompletePacket)
							|| (foundIncompletePacket 
							&& incompletePacket.GetAbsoluteDiff(edr.Created).TotalSeconds > _waitPacketPartsSeconds )
						)
					)
					{
						objMainLogging.Info("New INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(edr.Data));
						_dictIncompletePackets.AddOrUpdate(remoteEndPoint, edr);
						newEdr = null;
						return false;
					}
					//end new start

					if (foundIncompletePacket)
					{
						//packets arrive too late or incorrect, remove the incomplete packet
						//and use the new one
						if (incompletePacket.GetAbsoluteDiff(edr.Created).TotalSeconds > _waitPacketPartsSeconds)
						{
							// Reached only when the buffer fails the protocol check and the cached
							// fragment is stale: the fragment is dropped and the buffer is
							// processed on its own.
							clearCachedPacket(remoteEndPoint);
							newEdr = edr;
							return true;
						}
						else
						{
							// Within the wait window the bytes are appended to the cached
							// fragment, which is returned for processing but is not removed from
							// the cache here.
							if (incompletePacket != null)
								incompletePacket.Concat(edr.Data);
							newEdr = incompletePacket;
							objMainLogging.Info("Appended INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(newEdr.Data));
							return true;
						}
					}
				}
			}
			// Reached when a headerless buffer has no pending fragment and fails the protocol
			// check. It is also reached when the header and length are valid but the packet is
			// still invalid. In both cases the buffer is processed as is.
			newEdr = edr;
			return true;
		}

		/// <summary>
		/// If Time Zone of the device is defined it will consider the DateTime_Actual as local Time Zone, converts the lr.Generated_Utc 
		/// to the specific time zone and writes it into lr.DateTime_Actual, else it will use the default time zone if one is set,
		/// otherwise it will consider time zone as UTC and writes UTC in lr.DateTime_Actual
		/// </summary>
		/// <param name="lr"></param>
		/// <param name="dev"></param>
		private void ConvertGeneratedUtcToLocal(LocationReport lr, Device dev)
		{
			DateTimeZone dtz;
			if (string.IsNullOrEmpty(dev.TimeZone))
			{
				if (_ltfrbDefaultDateTimeZone != null)
				{
					dtz = getDateTimeZoneProvider(_ltfrbDefaultDateTimeZone);
					// ToDateTimeUnspecified gives the zone's wall-clock time; e.g. 12:00 UTC in a
					// zone at UTC+8 becomes 20:00 with an unspecified kind.
					lr.DateTime_Actual = Instant.FromDateTimeUtc(lr.Generated_Utc.Value).InZone(dtz).ToDateTimeUnspecified();
				}
				else
				{
					lr.DateTime_Actual = lr.Generated_Utc;
				}
			}
			else
			{
				dtz = getDateTimeZoneProvider(dev.TimeZone);
				lr.DateTime_Actual = Instant.FromDateTimeUtc(lr.Generated_Utc.Value).InZone(dtz).ToDateTimeUnspecified();
			}
		}

		/// <summary>
		/// Reverses ConvertGeneratedUtcToLocal by passing DateTime_Actual to InZone with the device
		/// zone, or with _ltfrbDefaultDateTimeZone when the device has none; DateTime_Actual must
		/// have a value.
		/// </summary>
		private void ConvertLocalToGeneratedUtc(LocationReport lr, Device dev)
		{
			if (!string.IsNullOrEmpty(dev.TimeZone))
			{
				lr.Generated_Utc = InZone(lr.DateTime_Actual.Value, dev.TimeZone);
			}
			else
			{
				lr.Generated_Utc = InZone(lr.DateTime_Actual.Value, _ltfrbDefaultDateTimeZone);
			}
		}

		/// <summary>
		/// True only when a non-empty fragment is cached for this endpoint and M2Mv2.IsM2Mv2 does
		/// not recognise its bytes; an unknown endpoint, a missing entry or an empty entry gives
		/// false.
		/// </summary>
		private Boolean hasIncompletePacketNonM2Mv2(String remoteEndPointString)
		{
			if (remoteEndPointString == M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT)
			{
				return false;
			}
			EAGprsClientDataReceivedEventArgs incompletePacket = null;
			if (_dictIncompletePackets.TryGetValue(remoteEndPointString, out incompletePacket))
			{
				if (incompletePacket != null && incompletePacket.Data != null && incompletePacket.Data.Length > 0)
				{
					Boolean isM2Mv2 = M2Mv2.IsM2Mv2(incompletePacket.Data);

					return !isM2Mv2;
				}
			}
			return false;
		}

		/// <summary>
		/// True when a non-empty cached fragment parses as M2Mv2 and passes its protocol check;
		/// both helpers return false for an endpoint with nothing cached.
		/// </summary>
		private Boolean hasIncompletePacketsM2Mv2(String remoteEndPointString)
		{
			if (remoteEndPointString == M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT)
			{
				return false;
			}
			EAGprsClientDataReceivedEventArgs incompletePacket = null;
			Boolean exists = _dictIncompletePackets.TryGetValue(remoteEndPointString, out incompletePacket);

			if (exists && incompletePacket != null && incompletePacket.Data != null && incompletePacket.Data.Length > 0)
			{
				M2Mv2 m2mv2 = new M2Mv2(incompletePacket.Data);
				Boolean isValid = m2mv2.IsValidProtocol;

				return isValid;
			}
			return false;
		}

		/// <summary>
		/// Follows the same decision flow as checkIncompletePackets, using an M2Mv2 parse. Because
		/// it shares _dictIncompletePackets, a fragment from either protocol can be cached or
		/// merged here.
		/// </summary>
		Boolean checkIncompleteM2Mv2Packets(M1GprsClientConnection gprsClientSender, EAGprsClientDataReceivedEventArgs edr, M2Mv2 m2mv2, out EAGprsClientDataReceivedEventArgs newEdr)
		{
			if (m2mv2.IsValid)
			{
				newEdr = edr;
				return true;
			}

			string remoteEndPoint = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();

			objMainLogging.Info("Checking incomplete packets for: " + remoteEndPoint);

            EAGprsClientDataReceivedEventArgs incompletePacket = null;

            Boolean foundIncompletePacket = _dictIncompletePackets.TryGetValue(remoteEndPoint, out incompletePacket);

			if (remoteEndPoint == M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT)
			{
				newEdr = edr; //do not append
				return false;
			}

			if (!m2mv2.IsValid)
			{
				//if has Header
				//but not completed length
				if (m2mv2.IsValidHeader && !m2mv2.IsValidPacketLength)
				{
					//incomplete packet
					objMainLogging.Info("New INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(edr.Data));
					_dictIncompletePackets.AddOrUpdate(remoteEndPoint, edr);
					newEdr = null; //do not append
					return false;
				}
				//and doesnt have the header
				else if (!m2mv2.IsValidHeader)
				{
					objMainLogging.Info("Appending INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(edr.Data));
					//if possibly the start of a new packet, check it before appending
					if (m2mv2.IsValidProtocol
						&& ((!foundIncompletePacket) ||
							(foundIncompletePacket && incompletePacket.GetAbsoluteDiff(edr.Created).TotalSeconds > _waitPacketPartsSeconds)
							)
						)
					{
						objMainLogging.Info("New INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(edr.Data));
						_dictIncompletePackets.AddOrUpdate(remoteEndPoint, edr);
						newEdr = null; //do not append
						return false;
					}
					if (foundIncompletePacket)
					{
						//packets arrive too late or incorrect, remove the incomplete packet
						//and use the new one
						if (incompletePacket.GetAbsoluteDiff(edr.Created).TotalSeconds > _waitPacketPartsSeconds)
						{
							clearCachedPacket(remoteEndPoint);
							newEdr = edr; //do not append
							return true;
						}
						else
						{
							if (incompletePacket != null)
								incompletePacket.Concat(edr.Data);
							newEdr = incompletePacket;
							objMainLogging.Info("Appended INCOMPLETE packet for " + remoteEndPoint + ": " + BitConverter.ToString(newEdr.Data));
							return true;
						}
					}
				}
			}
			newEdr = edr; //do not append
			return true;
		}

		public void clearCachedPacket(String remoteEndPointString)
		{
			_dictIncompletePackets.Remove(remoteEndPointString);
		}

		/// <summary>
		/// Logs the discarded bytes with code 4005. When a parsed packet is given, it writes that
		/// packet's sender and payload to the SMS log and then disposes it. A null edr skips
		/// everything, including the disposal, and the cache is left untouched.
		/// </summary>
		public void disposeIncompletePacket(String remoteEndPointString, M1Data mdata, String message, EAGprsClientDataReceivedEventArgs edr)
		{
			if (edr == null)
			{
				return;
			}

			objMainLogging.Info(FormatCustomMessage(4005, message + ": " + remoteEndPointString + " - " + m_rmMainResxManager.GetString("GPRSBytesDisregarded") + " - " + BitConverter.ToString(edr.Data)));

			if (mdata != null)
			{
				objSMSLogging.Warn(remoteEndPointString + ", " + mdata.SenderID + ": " + mdata.PayloadString);
				mdata.Dispose();
				mdata = null;
			}
		}

		/// <summary>
		/// Packs the arguments into ZoneCheckingParams for the worker threads; this overload queues
		/// no connection, so ProcessZoneChecking receives a null sender.
		/// </summary>
		void QueueProcessZoneChecking(Device dev, LocationReport lrReference, String sMessage, LanguageFile lfToUse)
		{
			QueueProcessZoneChecking(dev, lrReference, sMessage, lfToUse, null);
		}
		void QueueProcessZoneChecking(Device dev, LocationReport lrReference, String sMessage, LanguageFile lfToUse, M1GprsClientConnection gprsClientSender)
		{
			ZoneCheckingParams zcp = new ZoneCheckingParams(dev, lrReference, sMessage, lfToUse);
			zcp.GprsClientSender = gprsClientSender;
			_zoneCheckingQueue.Enqueue(zcp);
		}

		/// <summary>
		/// Loads every RL_Zone_Device, ZonePoint and Zone row in pages of 1000 via Skip and Take,
		/// then passes all three lists to _zoneCache.SyncWithLock. A table of 2500 rows, for
		/// example, is read at offsets 0, 1000 and 2000.
		/// </summary>
		private void UpdateZoneCache()
		{
			LINQ_SQL_CoreDataContext dbcontext = new LINQ_SQL_CoreDataContext(sDBConnectionString);
			LINQ_SQL_BusinessDataContext dbcontextB = new LINQ_SQL_BusinessDataContext(sDBConnectionString);

			//get all the zones
			//offset
			int offset = 0;
			//chunk size
			int chunk = 1000;
			//count
			offset = 0;
			int count = dbcontext.RL_Zone_Devices.Select(rlzdev => rlzdev).Count();
			List<RL_Zone_Device> cacheRLZoneDevices = new List<RL_Zone_Device>();
			while (offset < count)
			{
				List<RL_Zone_Device> rlzs = dbcontext.RL_Zone_Devices.Select(rlzdev => rlzdev).Skip(offset).Take(chunk).ToList();
				cacheRLZoneDevices.AddRange(rlzs);
				offset += chunk;
			}

			//reset offset to zero
			offset = 0;
			count = dbcontext.ZonePoints.Select(zp => zp).Count();
			List<ZonePoint> cacheZonePoints = new List<ZonePoint>();
			while (offset < count)
			{
				List<ZonePoint> zs = dbcontext.ZonePoints.Select(zp => zp).Skip(offset).Take(chunk).ToList();
				cacheZonePoints.AddRange(zs);
				offset += chunk;
			}
			//reset offset to zero
			offset = 0;
			count = dbcontext.Zones.Select(z => z).Count();
			List<Zone> cacheZones = new List<Zone>();
			while (offset < count)
			{
				List<Zone> zs = dbcontext.Zones.Select(z => z).Skip(offset).Take(chunk).ToList();
				cacheZones.AddRange(zs);
				offset += chunk;
			}

			// If any query throws, this call is never reached and the cache keeps its previous
			// contents.
			_zoneCache.SyncWithLock(cacheZones, cacheZonePoints, cacheRLZoneDevices);
		}

		private void h_tmPollZoneRecordsUpdateElapsed(Object sender, ElapsedEventArgs e)
		{
			try
			{
				UpdateZoneCache();
			}
			catch (Exception ee)
			{
				objMainLogging.Error("Failed to update zone records. " + ee.Message);
			}
		}

		/// <summary>
		/// Loads the cache once, then starts _countZoneCheckingThreads threads even if that load
		/// failed. They are default foreground threads, so they keep the process alive until each
		/// sees _isStopping.
		/// </summary>
		private void StartZoneChecking()
		{
			try
			{
				UpdateZoneCache();	
			}
			catch (Exception ee)
			{
				objMainLogging.Error("Failed to get zone records. Can't start zone checking. " + ee.Message);
			}

			for (int i = 0; i < _countZoneCheckingThreads; i++)
			{
				ThreadStart ths = new ThreadStart(ZoneCheckingLoop);
				Thread t = new Thread(ths);
				t.Start();
			}
		}

		/// <summary>
		/// Shared by all zone threads. When TryDequeue loses a race for the last item, the pass
		/// simply repeats. An empty queue causes a one-second sleep, so a new check can wait about
		/// that long. The loop runs at least once and exits after the current item once _isStopping
		/// is true.
		/// </summary>
		private void ZoneCheckingLoop()
		{
			do
			{
				int count = _zoneCheckingQueue.Count;
				if (count > 0)
				{
					//deque message
					ZoneCheckingParams zcp = null;
					if (_zoneCheckingQueue.TryDequeue(out zcp))
					{
						M1GprsClientConnection gprsClientSender = null;

						if (zcp.GprsClientSender != null)
						{
							gprsClientSender = (M1GprsClientConnection) zcp.GprsClientSender;
						}

						ProcessZoneChecking(zcp.Dev, zcp.LRReference, zcp.SMessage, zcp.LFToUse, new LINQ_SQL_CoreDataContext(sDBConnectionString), new LINQ_SQL_BusinessDataContext(sDBConnectionString), gprsClientSender);
					}
				}
				else
				{
					Thread.Sleep(1000);
				}
			} while (!_isStopping);
		}
	}
}
