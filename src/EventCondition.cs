/*
 * Decides whether an Animator's current parameter values satisfy a list of serialized comparisons.
 * Test reads each entry's named parameter from the Animator as an int, float or bool. It compares
 * that value with the entry's stored value under the entry's mode. It returns false at the first
 * entry that fails and true otherwise, so the entries combine as a logical AND.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable 0219, 0414

[System.Serializable]
public class EventCondition {
    public List<EventConditionEntry> conditions = new List<EventConditionEntry>();

    /// <summary>
    /// An empty list passes. For example, an Int entry with mode GreaterThan and intValue 3 fails
    /// when the parameter is 3, because 3 &lt;= 3 returns false.
    /// </summary>
    public bool Test(Animator animator) {
        if (conditions.Count == 0)
            return true;

        foreach (EventConditionEntry cond in conditions) {
            // Entries with no parameter name are skipped and count as passing.
            if (String.IsNullOrEmpty(cond.conditionParam))
                continue;

            switch (cond.conditionParamType) {
                case EventConditionParamTypes.Int: {
                        int value = animator.GetInteger(cond.conditionParam);
                        switch (cond.conditionMode) {
                            case EventConditionModes.Equal:
                                if (value != cond.intValue)
                                    return false;
                                break;
                            case EventConditionModes.NotEqual:
                                if (value == cond.intValue)
                                    return false;
                                break;
                            case EventConditionModes.GreaterThan:
                                if (value <= cond.intValue)
                                    return false;
                                break;
                            case EventConditionModes.LessThan:
                                if (value >= cond.intValue)
                                    return false;
                                break;
                            case EventConditionModes.GreaterEqualThan:
                                if (value < cond.intValue)
                                    return false;
                                break;
                            case EventConditionModes.LessEqualThan:
                                if (value > cond.intValue)
                                    return false;
                                break;
                        }
                    }
                    break;

                // Float entries check only GreaterThan and LessThan; under any other mode the
                // value is read but the entry never fails.
                case EventConditionParamTypes.Float: {
                        float value = animator.GetFloat(cond.conditionParam);
                        switch (cond.conditionMode) {
                            case EventConditionModes.GreaterThan:
                                if (value <= cond.floatValue)
                                    return false;
                                break;
                            case EventConditionModes.LessThan:
                                if (value >= cond.floatValue)
                                    return false;
                                break;
                        }
                    }
                    break;

                case EventConditionParamTypes.Boolean: {
                        bool value = animator.GetBool(cond.conditionParam);
                        switch (cond.conditionMode) {
                            // Booleans ignore the mode and always test equality with boolValue.
                            default:
                                if (value != cond.boolValue)
                                    return false;
                                break;
                        }
                    }
                    break;
            }
        }

        return true;
    } // Test
}
