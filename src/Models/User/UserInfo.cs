namespace IxbeTia.Models.User
{
    /// <summary>
    /// The signed-in user as the API describes it
    /// </summary>
    public class UserInfo
    {
        public int id { get; set; }
        public string? full_name { get; set; }
        public string? username { get; set; }
        public string? phone { get; set; }
    }
}
