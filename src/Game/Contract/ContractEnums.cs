/*
 * Defines the contract enumerations: train category, reuse mode (arrive, reuse or spawn paired
 * with exit, keep or disappear) and the contract status values.
 */
using Game.Railroad;
using Game.Schedule;
using Game.Train;

namespace Game.Contract
{
    /// Different types of train contracts.
    public enum TrainType
    {
        FREIGHT,
        IC, // Intercity train
        REG, // regional train
        COMMUTER
    };

    public enum ReuseMode
    {
        ARRIVE_EXIT,
        ARRIVE_KEEP,
        REUSE_EXIT,
        SPAWN_EXIT,
        SPAWN_DISAPPEAR,
        ARRIVE_DISAPPEAR
    }
    
    public enum ContractStatus
    {
        NEW, TRIAL, REJECTED, ACCEPTED, ACTIVE, EXPIRED
    }

}
