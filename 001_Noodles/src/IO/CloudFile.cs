namespace Noodles.IO
{
    public static class CloudFile
    {
        /// <summary>
        /// Copies the packaged file at path (under Content) into persistent storage at the same
        /// path when storage does not have it yet.
        /// </summary>
        public static void Syncronize(string path)
        {
            if (PersistentStorage.FileExists(path))
            {
                return;
            }

            Stream input = FileStream.OpenResource(path);
            FileStream output = PersistentStorage.GetFileStream(path, FileMode.Create);
            input.BaseStream().CopyTo(output.BaseStream());
            output.Dispose();
            input.Dispose();
        }
    }
}
