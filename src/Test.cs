using System.Net.NetworkInformation;
using UnityEngine;

public class Test : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        // Only logs when the file is absent; nothing else depends on the result.
        if (!System.IO.File.Exists("E:/abc.exe"))
        {
            Debug.Log("StartError");
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
