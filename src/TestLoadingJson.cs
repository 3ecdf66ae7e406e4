/*
 * Exercises Json.NET with a Point wrapper: it logs the inspector value as JSON and fills simple2
 * by parsing the json string.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class Simple
{
    public Point point;
}

public class TestLoadingJson : MonoBehaviour
{
    public Simple simple;
    public string json;
    public Simple simple2;

    void Start()
    {
        Debug.Log(JsonConvert.SerializeObject(simple));
        simple2 = JsonConvert.DeserializeObject<Simple>(json);
    }
}
