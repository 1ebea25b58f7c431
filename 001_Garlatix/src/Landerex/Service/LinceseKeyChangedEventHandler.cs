namespace Garlatix.Landerex.Service
{
    /// <summary>
    /// ライセンスキーが更新されたときのデリゲート
    /// </summary>
    /// <param name="path">設置パス</param>
    public delegate void LinceseKeyChangedEventHandler(string path);
}
