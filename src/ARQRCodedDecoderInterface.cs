/*
 * Adds to the base data-access contract a lookup of decoder entities by code.
 */
using SQLite;
namespace SolvoRix
{
	public interface ARQRCodedDecoderInterface : ARBaseInterface<QRCodedDecoderEntity>
	{
		QRCodedDecoderEntity GetByCode(SQLiteConnection sqliteConnection, string code);
	}
}
