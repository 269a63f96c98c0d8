/*
 * Keeps zones, zone points and zone-to-device links in memory for lookups, with every reader and
 * the bulk refresh guarded by one lock object. SyncWithLock replaces all three lists at once under
 * that lock, so a reader sees either all old or all new data. The getters filter inside the lock
 * and return a new list, so callers can iterate after the lock is released. The updateZones,
 * addZones and deleteZones methods edit _zones in place by walking two ID-sorted lists together.
 */
using System.Collections.Generic;
using System.Linq;



namespace Pelvotra.M1.Core
{
    public class ZoneCache
    {
        private List<Zone> _zones = new List<Zone>();

        private List<ZonePoint> _zonePoints = new List<ZonePoint>();

        private List<RL_Zone_Device> _rlZoneDevices = new List<RL_Zone_Device>();

        /// <summary>
        /// Taken by SyncWithLock and by all three getters, so a read never runs while the lists are
        /// being swapped.
        /// </summary>
        private object syncLock = new object();

        /// <summary>
        /// The three lists are stored by reference, not copied, so the caller's list objects become
        /// the cache contents.
        /// </summary>
        public void SyncWithLock(List<Zone> zones, List<ZonePoint> zonePoints, List<RL_Zone_Device> rlZoneDevices)
        {
            lock (syncLock)
            {
                syncZones(zones);

                updateZonePoints(zonePoints);

                updateRLZoneDevices(rlZoneDevices);
            }
        }

        public Zone GetZone(int id)
        {
            Zone zone = null;

            lock (syncLock)
            {
                // Returns the first zone with that ID, or null when none matches.
                zone = _zones.Cast<Zone>().Where(z => z.ID == id).FirstOrDefault();
            }

            return zone;
        }

        public List<RL_Zone_Device> GetRLZonesForDeviceId(int id)
        {
            List<RL_Zone_Device> list;

            lock (syncLock)
            {
                // ToList builds the result while the lock is held, so later swaps by SyncWithLock
                // do not affect the returned list.
                list = _rlZoneDevices.Cast<RL_Zone_Device>().Where(z => z.DeviceID == id).ToList();
            }

            return list;
        }

        public List<ZonePoint> GetZonePointsForZoneId(int zoneId)
        {
            List<ZonePoint> list;
            lock (syncLock)
            {
                list = _zonePoints.Cast<ZonePoint>().Where(zp => zp.ZoneID == zoneId).ToList();
            }
            return list;
        }

        public void syncZones(List<Zone> zones)
        {
            _zones = zones;
        }

        /// <summary>
        /// Assumes both lists are sorted by ascending ID, and j carries over between outer passes.
        /// With cache IDs [1,3,5] and input [3,5], 3 matches at j=1 and is replaced, then j=2
        /// matches 5.
        /// </summary>
        public void updateZones(List<Zone> zones)
        {
            int i = 0, j = 0;
            for (i = 0; i < zones.Count; i++)
            {
                Zone newZone = zones[i];
                Zone oldZone = null;
                for (j = j; j < _zones.Count; j++)
                {
                    oldZone = _zones[j];
                    if (newZone.ID <= oldZone.ID)
                        break;
                }
                if (oldZone != null && newZone.ID == oldZone.ID)
                {
                    _zones[j] = newZone; j++;
                }
            }
        }

        /// <summary>
        /// Inserts each new zone before the first cached zone whose ID is equal or higher. With
        /// cache [1,5] and input [3], j stops at 1, giving [1,3,5], and j moves to 2.
        /// </summary>
        public void addZones(List<Zone> zones)
        {
            int i = 0, j = 0;
            for (i = 0; i < zones.Count; i++)
            {
                Zone newZone = zones[i];
                Zone oldZone = null;
                for (j = j; j < _zones.Count; j++)
                {
                    oldZone = _zones[j];
                    if (newZone.ID <= oldZone.ID)
                        break;
                }
                if (j == _zones.Count || newZone.ID <= oldZone.ID)
                {
                    _zones.Insert(j, newZone); j++;
                }
            }
        }

        public void deleteZones(List<Zone> zones)
        {
            int i = 0, j = 0;
            for (i = 0; i < zones.Count; i++)
            {
                Zone oldZone = zones[i];
                Zone cachedZone = null;
                for (j = j; j < _zones.Count; j++)
                {
                    cachedZone = _zones[j];
                    if (oldZone.ID <= cachedZone.ID)
                        break;
                }
                if (cachedZone != null && oldZone.ID == cachedZone.ID)
                {
                    // j is not advanced here because RemoveAt shifts the next cached zone into
                    // index j.
                    _zones.RemoveAt(j);
                }
            }
        }

        public void updateZonePoints(List<ZonePoint> zonePoints)
        {
            _zonePoints = zonePoints;
        }

        public void updateRLZoneDevices(List<RL_Zone_Device> rlZoneDevices)
        {
            _rlZoneDevices = rlZoneDevices;
        }

    }

}
