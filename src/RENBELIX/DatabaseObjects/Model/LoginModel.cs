namespace EvveRo.RENBELIX.DatabaseObjects.Model
{
    /// <summary>The login remembered on this computer (DSCInitialFile.StoreLoginInfo / RecoverLoginInfo).</summary>
    public class LoginModel
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }
}
