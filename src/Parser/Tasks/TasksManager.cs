namespace Parser.Tasks
{
    public class TasksManager
    {
    }
}
