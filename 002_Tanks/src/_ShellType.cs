/*
 * The kind of a shell, as the shell shop's "type" number (cast from ShellShop.type), and the kind of
 * gun a tank model carries, read by name from a tank description.
 */
public enum _ShellType
{
}

public enum _GunType
{
    Single
}
