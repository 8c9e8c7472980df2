/*
 * Tracks the spots where shoppers stand at a furniture piece, each with a marker node, a facing
 * offset in radians and an occupied flag. GetAvailablePosition claims the first free spot in
 * constructor order and returns null when none is free. IsAvailable checks without claiming. A
 * spot is freed with Release, which raises its Released event.
 */
using Godot;

public class StandPositions
{
    private Position[] standPositions;

    public StandPositions(params (Position3D, float)[] positions)
    {
        standPositions = new Position[positions.Length];
        for (int i = 0; i < positions.Length; i++)
        {
            var p = positions[i];
            standPositions[i] = new Position(p.Item1, p.Item2);
        }
    }

    public Position[] GetAllPositions()
    {
        // Returns the internal array itself, not a copy.
        return standPositions;
    }

    public Position GetPosition(int index)
    {
        return standPositions[index];
    }

    public Position GetAvailablePosition()
    {
        foreach (var position in standPositions)
        {
            // Marks the spot occupied before returning it, so two callers never receive the same
            // free spot.
            if (!position.Occupied) { position.Occupy(); return position; }
        }
        return null;
    }

    public bool IsAvailable()
    {
        foreach (var position in standPositions)
        {
            if (!position.Occupied) return true;
        }
        return false;
    }

    public class Position
    {
        public event ReleasedHandler Released;
        public delegate void ReleasedHandler(Position position);
        public bool Occupied { get; private set; }
        public float FacingOffset { get; }
        public Position3D Marker { get; }
        /// <summary>
        /// Read live from the marker node, so it follows the furniture if it moves.
        /// </summary>
        public Vector3 Pos => Marker.GlobalTranslation;

        public Position(Position3D marker, float facingOffset)
        {
            FacingOffset = facingOffset;
            Marker = marker;
            Occupied = false;
        }
        public void Occupy()
        {
            Occupied = true;
        }

        public void Release()
        {
            Occupied = false;
            // Fires after Occupied is cleared, so handlers already see the spot as free.
            Released?.Invoke(this);
        }
    }
}
