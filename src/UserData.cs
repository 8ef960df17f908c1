/*
 * Instance creates the one UserData on first access and passes it to FileUtils to load from the
 * USER_DATA save; Save writes this object back under that name.
 */
using System;

[Serializable]
public class UserData
{
    private const string save_name = "USER_DATA";
    private static UserData instance;

    public bool tosAccepted;
    public bool isVersionPremium;

    public static UserData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UserData();
                FileUtils.LoadFromFile<UserData>(ref instance, save_name);
            }
            return instance;
        }
    }

    public void Save()
    {
        FileUtils.SaveToFile<UserData>(this, save_name);
    }
}
