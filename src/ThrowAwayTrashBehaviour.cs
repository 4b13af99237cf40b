/// <summary>
/// Makes a person discard trash. As a listener, onReachNewBlock switches a person to this behaviour
/// on a Path while carrying trash (guests only while IN_PARK). It does so when some trash is
/// overdue and may land on that block, or when the path has bins and either Tidiness is at most
/// 0.25 or an empty bin exists. Initialize picks an empty bin on the current path. tick waits until
/// walkedToOnCurrentBlock reaches the bin within 0.4, then queues throwing all trash in. Without a
/// bin it tosses each overdue item, and tidy people complain. Either way the person returns to
/// roaming.
/// </summary>
public class ThrowAwayTrashBehaviour : PersonBehaviour, OnReachNewBlockListener
{
	[SerializedReference]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private TrashBin trashBin;

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			Path path;
			if ((path = (this.person.currentBlock as Path)) != null && path.hasTrashBins())
			{
				this.trashBin = path.getEmptyTrashBin();
			}
		}
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		this.trashBin = null;
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (SerializedMonoBehaviour.exists(this.trashBin) && !this.person.walkedToOnCurrentBlock(this.trashBin.logicTransform.position, 0.4f))
		{
			return;
		}
		if (SerializedMonoBehaviour.exists(this.trashBin))
		{
			ExecuteOnMainThread.add<ActionThrowAllTrashIntoBin>().set(this.person, this.trashBin);
		}
		else
		{
			bool tossedTrash = false;
			foreach (Trash trash in this.person.getFromInventory<Trash>())
			{
				if (trash.hasBeenCarriedForTooLong(this.person))
				{
					ExecuteOnMainThread.add<ActionTossItem>().set(this.person, trash);
					tossedTrash = true;
				}
			}
			if (tossedTrash && this.person.Tidiness > 0.25f)
			{
				this.person.think(new Thought(I18N.GetString("There are no trash bins around here!"), Thought.Emotion.SAD, null));
			}
		}
		this.person.instantlyChangeBehaviour<RoamingBehaviour>();
	}

	public void onReachNewBlock(Person person)
	{
		if (person.currentBlock is Path && person.doesCarryTrash())
		{
			if (person is Guest && (person as Guest).visitingState != Guest.VisitingState.IN_PARK)
			{
				return;
			}
			Path path = (Path)person.currentBlock;
			bool hasOverdueTrash = false;
			foreach (Trash trash in person.getFromInventory<Trash>())
			{
				if (trash.isValidLandingBlock(person.currentBlock) && trash.hasBeenCarriedForTooLong(person))
				{
					hasOverdueTrash = true;
					break;
				}
			}
			if (!hasOverdueTrash)
			{
				if (!path.hasTrashBins())
				{
					return;
				}
				if (person.Tidiness > 0.25f && !SerializedMonoBehaviour.exists(path.getEmptyTrashBin()))
				{
					return;
				}
			}
			person.instantlyChangeBehaviour<ThrowAwayTrashBehaviour>();
		}
	}

	public override string getDescription()
	{
		return I18N.GetString("Throwing away trash");
	}
}
