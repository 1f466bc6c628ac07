/*
 * Loads a customer-type table once from a fixed resource path as a singleton. For a requested
 * type, it returns the first matching entry and loads that entry's prefab from Resources on first
 * use, caching it on the entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the information for various types of customers
/// </summary>
public class OtherCustomerTypes : SimpleRes<OtherCustomerTypes> {
    [System.Serializable]
    public class Info {
        public CustomerTypes m_Type;

        public string m_Resource;

        public GameObject m_Prefab { get; set; }
    }

    public List<Info> m_CustomerInfo;

    private const string m_ResourcePath = "OtherCustomerTypes/";

    private static string GetPath() {
        return "OtherCustomerTypes/OtherCustomerTypes";
    }

    /// <summary>
    /// Loads the table on the first call; returns null when no entry matches the type.
    /// </summary>
    public static Info GetInfo(CustomerTypes type) {
        if (instance == null) {
            LoadInstance(GetPath());
        }

        return instance.InstanceGetInfo(type);
    }

    public Info InstanceGetInfo(CustomerTypes type) {
        foreach (Info info in m_CustomerInfo) {
            if (info.m_Type == type) {
                if (info.m_Prefab == null) {
                    // If the load returns null, m_Prefab stays null and the load is tried again
                    // next time.
                    info.m_Prefab = (GameObject)Resources.Load(m_ResourcePath + info.m_Resource);
                }

                return info;
            }
        }

        return null;
    }
}
