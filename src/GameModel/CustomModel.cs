namespace GameModel
{
    public class CustomModel
    {
    }
}
