/*
 * Metadata stored by MessagePack at the start of a save. Defaults give version 1, zero playing
 * time, the current UTC time and an initial main scenario state.
 */
using System;
using MessagePack;

namespace JalneNix
{
    [MessagePackObject]
    public class SaveUnitHeader
    {
        [Key(0)]
        public int Version { get; set; } = 1;
        
        [Key(1)]
        public string PlaceId { get; set; }
        
        [Key(2)]
        public TimeSpan PlayingTime { get; set; } = TimeSpan.Zero;

        [Key(3)]
        public DateTime SavedTimeUtc { get; set; } = DateTime.UtcNow;
        
        [Key(4)]
        public ScenarioState MainScenarioState { get; set; } = new("MS", "A", 0, 0);

        public void UpdateSavedTime()
        {
            SavedTimeUtc = DateTime.UtcNow;
        }
    }
}
