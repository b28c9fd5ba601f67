namespace NhMainConfig
{
    /// <summary>
    /// An item of the right panel's reverb list: the name it shows and the value of the reverb
    /// setting it stands for.
    /// </summary>
    public class Reverb
    {
        public string Name { get; set; }

        public float Value { get; set; }
    }
}
