using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Rank data files: LoadData/SaveData move the file text, the Setting methods turn it into the
/// shooter list and back.
/// </summary>
public class FileMgr : Singleton<FileMgr>
{
    private string strRankData = "[]";

    public void LoadData(string path)
    {
        strRankData = File.Exists(path) ? File.ReadAllText(path) : "[]";
    }

    public void LoadShooterDataSetting(List<Define.ShooterData> shooterDatas)
    {
        shooterDatas.Clear();
        shooterDatas.AddRange(JsonConvert.DeserializeObject<List<Define.ShooterData>>(strRankData));
    }

    /// <summary>
    /// bAddPlayData adds a copy of the finished round's shooter before the list is written.
    /// </summary>
    public void SaveRankDataSetting(List<Define.ShooterData> shooterDatas, bool bAddPlayData)
    {
        if (bAddPlayData && Define.shooterData != null)
        {
            shooterDatas.Add(Define.shooterData.DeepCopy());
        }
        strRankData = JsonConvert.SerializeObject(shooterDatas, Formatting.Indented);
    }

    public void SaveData(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, strRankData);
    }
}
