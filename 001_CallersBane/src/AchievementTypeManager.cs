/*
 * Holds achievement types in one shared instance, indexed by id and by group id, and answers
 * progress queries against a caller's list of unlocked ids. The public feed sorts each batch by
 * group and then id before filing it, so within one batch every group list is in ascending id
 * order. The highest-unlocked and lowest-locked searches rely on that order. reset clears both
 * maps. Feeding again without reset appends to the existing group lists, so repeated types appear
 * twice there, while the id map keeps only the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * This class is a singleton.
 */
public class AchievementTypeManager {
    private static AchievementTypeManager _instance = new AchievementTypeManager();

    public static AchievementTypeManager getInstance() {
        return _instance;
    }

    public void reset() {
        _idToType.Clear();
        _groups.Clear();
    }

    private void feed(AchievementType t) {
        if (t != null) {
            _idToType[t.id] = t;
            if (!_groups.ContainsKey(t.group)) {
                _groups[t.group] = new List<AchievementType>();
            }
            _groups[t.group].Add(t);
        }
    }
    //sorts them by group followed by id so theyre easy to access
    public void feed(AchievementType[] types) {
        var temptypes = types.ToList();
        // The comparer subtracts the short values, which cannot overflow an int. For example,
        // group 3 against group 5 gives -2, so group 3 comes first, and equal groups fall back to
        // comparing ids.
        temptypes.Sort((a, b) => a.group != b.group ? (a.group - b.group) : (a.id - b.id));
        foreach (var type in temptypes) {
            feed(type);
        }
    }

    /// <summary>
    /// An unknown id logs a warning and yields null.
    /// </summary>
    public AchievementType get(short id) {
        AchievementType ret;
        if (_idToType.TryGetValue(id, out ret)) {
            return ret;
        }
        Log.warning("AchievementTypeManager::get. Couldn't find AchievementType with id " + id);
        return null;
    }

    public AchievementType[] get(ICollection<short> ids) {
        // Unknown ids are dropped, so the array can be shorter than ids.
        return ids.Select(id => get(id)).Where(a => a != null).ToArray();
    }

    public List<AchievementType> getAll() {
        return new List<AchievementType>(_idToType.Values);
    }

    public List<short> getGroups() {
        return _groups.Keys.ToList();
    }
    //Return ordered list of achievement types by group
    public List<AchievementType> getGroup(short groupId) {
        // Returns the stored list itself, not a copy, so callers that change it change the
        // manager's data.
        if (_groups.ContainsKey(groupId)) {
            return _groups[groupId];
        }
        Log.warning("Don't have the AchievementGroup " + groupId);
        return null;
    }

    public bool isProgressAchievement(AchievementType t) {
        return isProgressAchievement(t.group);
    }

    public bool isProgressAchievement(short groupId) {
        var achievementTypes = getGroup(groupId);
        if (achievementTypes == null || achievementTypes.Count <= 1) {
            return false;
        }
        // A group counts as progress only with at least two types and a first, lowest-id type
        // whose sortId is above 0.
        return (achievementTypes[0].sortId > 0);
    }

    public bool isFillingAchievement(AchievementType t) {
        return isFillingAchievement(t.group);
    }
    
    public bool isFillingAchievement(short groupId) {
        var sameDescriptionAchievements = getGroup(groupId);
        if (sameDescriptionAchievements == null || sameDescriptionAchievements.Count <= 1) {
            return false;
        }
        var firstDesc = sameDescriptionAchievements[0].description;
        // A group is filling when it has two or more types that all share the first one's
        // description.
        var allSameDescriptions = sameDescriptionAchievements.Skip(1).All(a => a.description == firstDesc);
        return allSameDescriptions;
    }

    public void getUnlockedCount(short groupId, List<short> unlockedIds, out int unlockedCount, out int totalCount) {
        var achievementTypes = getGroup(groupId);
        // groupId must be a known group, because getGroup yields null otherwise and Count is then
        // read from it.
        totalCount = achievementTypes.Count;
        unlockedCount = 0;
        foreach (var type in achievementTypes) {
            if (unlockedIds.Contains(type.id)) {
                ++unlockedCount;
            }
        }
    }

    public bool isFullyUnlocked(short groupId, List<short> unlockedIds) {
        int a, b;
        getUnlockedCount(groupId, unlockedIds, out a, out b);
        // a is the unlocked count and b the total, so this is true only when every type in the
        // group is unlocked.
        return a == b;
    }
    //Get the highest unlocked achievement type or null if there is none.
    public AchievementType getHighestUnlocked(short groupId, List<short> unlockedIds) {
        var achievementTypes = getGroup(groupId);
        // Scans from the highest id down. For example, ids 10, 11, 12 with only 11 unlocked return
        // 11.
        for (var i = achievementTypes.Count - 1; i >= 0; i--) {
            var t = achievementTypes[i];
            if (unlockedIds.Contains(t.id)) {
                return t;
            }
        }
        return null;
    }

    public AchievementType getLowestLocked(short groupId, List<short> unlockedIds) {
        var achievementTypes = getGroup(groupId);
        if (achievementTypes == null || achievementTypes.Count == 0) {
            return null;
        }
        AchievementType lastLocked = null;
        // Scans down and stops at the first unlocked type, giving the locked type just above the
        // highest unlocked one. With ids 10, 11, 12: 10 unlocked gives 11, 12 unlocked gives null,
        // and none unlocked gives 10.
        for (var i = achievementTypes.Count - 1; i >= 0; i--) {
            var t = achievementTypes[i];
            if (unlockedIds.Contains(t.id)) {
                break;
            }
            lastLocked = t;
        }
        return lastLocked;
    }

    /// <summary>
    /// The id map keeps the last type fed per id, while the group lists keep insertion order.
    /// </summary>
    private Dictionary<short, AchievementType> _idToType = new Dictionary<short, AchievementType>();
    private Dictionary<short, List<AchievementType>> _groups = new Dictionary<short, List<AchievementType>>();

    public int size() {
        return _idToType.Count;
    }
}
