/*
 * Contract exposing a resource's data type, bytes, file name and hash.
 */
namespace ObvoTor.BL.Models
{
    public  interface IResource
    {
        string GetDataType();

        byte[] GetData();


        string GetFileName();
        string HashCode { get; }

    }
}
