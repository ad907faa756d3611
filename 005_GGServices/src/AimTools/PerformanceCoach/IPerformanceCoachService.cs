/*
 * Declares a disposable service that can be initialized, returns a performance coach config and
 * accepts an updated one.
 */
using System;
using GG.Models.AimTools.PerformanceCoach;

namespace GG.Services.AimTools.PerformanceCoach
{
    public interface IPerformanceCoachService : IDisposable
    {
        PerformanceCoachConfig GetConfig();

        void Initialize();

        void UpdateConfig(PerformanceCoachConfig config);
    }
}
