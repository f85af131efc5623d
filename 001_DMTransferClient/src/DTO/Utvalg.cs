/*
 * Plain id and name pair with no change notification or equality override.
 */
namespace DMTransferClient.DTO
{
    public class Utvalg
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
