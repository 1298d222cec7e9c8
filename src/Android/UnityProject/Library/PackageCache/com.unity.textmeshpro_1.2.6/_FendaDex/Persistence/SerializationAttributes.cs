namespace FendaDex.Persistence.SerializationAttributes
{
}
