/*
 * Supplies a target version and an action for each fixture version number.
 */
using System;
using System.Collections.Generic;

namespace FendaDex.Fixture
{
    public interface IFixturesProvider
    {
        int TargetVersion { get; }

        Dictionary<int, Action> GetFixturesByVersion();
    }
}
