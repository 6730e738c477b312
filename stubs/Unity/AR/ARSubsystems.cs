// Stand-in for Unity's AR subsystem types (UnityEngine.XR.ARSubsystems): trackable ids and kinds,
// plane detection modes and plane alignments.
using System;

namespace UnityEngine.XR.ARSubsystems
{
    [Flags]
    public enum TrackableType
    {
        PlaneWithinPolygon = 1,
        PlaneWithinBounds = 2,
        PlaneWithinInfinity = 4,
        PlaneEstimated = 8,
        Planes = PlaneWithinPolygon | PlaneWithinBounds | PlaneWithinInfinity | PlaneEstimated,
        /// <summary>The stand-in's device tracks planes only.</summary>
        AllTypes = Planes,
    }

    /// <summary>
    /// Unlike Unity's enum, there is no None member.
    /// </summary>
    [Flags]
    public enum PlaneDetectionMode { Horizontal = 1, Vertical = 2 }

    /// <summary>
    /// Only two of Unity's alignments are defined; HorizontalDown, Vertical and NotAxisAligned are
    /// absent.
    /// </summary>
    public enum PlaneAlignment { None = 0, HorizontalUp = 100 }

    public struct TrackableId : IEquatable<TrackableId>
    {
        public TrackableId(ulong subId1, ulong subId2) { this.subId1 = subId1; this.subId2 = subId2; }
        public ulong subId1 { get; }
        public ulong subId2 { get; }
        public bool Equals(TrackableId other) => subId1 == other.subId1 && subId2 == other.subId2;
        public override bool Equals(object obj) => obj is TrackableId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(subId1, subId2);
        public override string ToString() => $"{subId1:X16}-{subId2:X16}";
    }
}
